namespace DordaTra.LCC.In
{
    /// <summary>
    /// One "key=value" part of a command-line argument such as "type=capture|quit=true".
    /// </summary>
    public class Param
    {
        public string type;
        public string value;

        public Param(string type, string value)
        {
            this.type = type;
            this.value = value;
        }

        /// <summary>
        /// Splits at the first '=' ("lccUrl=a=b.lcc" gives lccUrl and "a=b.lcc"); null for a part
        /// without '='.
        /// </summary>
        public static Param ToArg(string arg)
        {
            if (string.IsNullOrEmpty(arg))
            {
                return null;
            }
            int index = arg.IndexOf('=');
            if (index < 0)
            {
                return null;
            }
            return new Param(arg.Substring(0, index), arg.Substring(index + 1));
        }

        public override string ToString()
        {
            return type + "=" + value;
        }
    }
}
