/*
 * Gathers the viewer's shared constants, such as data file names and extensions, argument keys,
 * language keys, tags, text limits and media types. It also holds the enums for geometry,
 * measurement, loading, UI layering, camera perspective, pivots, icons, render quality, relations
 * and clipping.
 */
namespace DordaTra.LCC.App
{
    public static class Const
    {
        public const string VERSION = "Viewer";
        public const string APP_NAME = "LCC_VIEWER";
        public const string WINDOWS = "WINDOWS";
        public const string UPDATER_PROGRAM_NAME = "LCCViewerUpdater.exe";
        public const string UPGRADE_DIR = "Upgrade";

        public const string OPEN = "open";
        public const string CLOSE = "close";
        public const string HIDE = "hide";

        // inno setup
        public const string INNO_SETUP_SYSTEM_SETTING_INI = "systemsetting.ini";
        public const string LANGUAGE = "Language";

        public const string ARG_TYPE = "type";

        public const string ARG_STUDIO = "studio";
        public const string ARG_CAPTURE = "capture";
        public const string ARG_LCC_URL = "lccUrl";
        public const string ARG_TRANSITION = "transition";
        public const string ARG_HTTP = "http";

        public const string ARG_LANGUAGE = "language";

        public const string ARG_INPUT = "input";
        public const string ARG_OUTPUT = "output";
        public const string ARG_QUIT = "quit";

        public const string DATA_BIN = "data.bin";
        public const string SHCOEF_BIN = "shcoef.bin";
        public const string INDEX_BIN = "index.bin";
        /// <summary>
        /// Same value as LCC_COLLISION_BIN, so both names refer to the file name collision.bin.
        /// </summary>
        public const string COLLISION_BIN = "collision.bin";
        /// <summary>
        /// Extensions here carry no leading dot, unlike what Path.GetExtension returns, so ".splat"
        /// must lose its dot before it equals SPLAT_EXTENSION.
        /// </summary>
        public const string SPLAT_EXTENSION = "splat";
        public const string SPLAT_FILE = "meta.splat";

        public const string LCC_EXTENSION = "lcc";
        public const string LCC_META_FILE = "meta.lcc";
        public const string LCC_FROM_PLY_FILE = "converted_from_ply.lcc";
        public const string ATTRS_LCP = "attrs.lcp";

        public const string LCC_COLLISION_BIN = "collision.bin";
        public const string LCC_COLLISION_LCI = "collision.lci";

        public const string ASSETS_DIR = "assets";

        public const string PLY_EXTENSION = "ply";

        public const string TRANSITION_EXTENSION = "lct";

        /// <summary>
        /// MASTER and SLAVE are the lower-case spellings of RelationType.Master and
        /// RelationType.Slave.
        /// </summary>
        public const string MASTER = "master";
        public const string SLAVE = "slave";

        public const string LCC_TEMP_DIR = "lccdata";
        /// <summary>
        /// Evaluates at compile time to 15,000,000, well inside the int range.
        /// </summary>
        public const int FULL_LOAD_THRESHOLD = 15 * 1000 * 1000;

        public const string LANGUAGE_KEY_CN = "Chinese";
        public const string LANGUAGE_KEY_EN = "English";
        public const string LANGUAGE_KEY_JP = "Japanese";

        public const string RAYCAST_LCC = "RaycastLCC";

        public const float CLICK_INTERVAL_MAX = 0.5f;

        public const int MARK_TITLE_MAX = 20;
        public const int MARK_DESCRIPTION_MAX = 500;

        public const string TAG_AXIS = "Axis";
        public const string TAG_CLIP_BOX = "ClipBox";

        public const string TAG_PLAYER = "Player";

        // add measurement
        public const string DISTANCE = "distance";
        /// <summary>
        /// DISTANCE and AREA are the lower-case names of MeasureType.Distance and MeasureType.Area.
        /// </summary>
        public const string AREA = "area";

        public const string PNG = "png";
        public const string JPG = "jpg";
        public const string JPEG = "jpeg";
        public const string MP4 = "mp4";

        public const string FBX_EXTENSION = "fbx";
        public const string GLB_EXTENSION = "glb";
        public const string OBJ_EXTENSION = "obj";

        /// <summary>
        /// These four strings are the lower-case names of IconCategory members 1 to 4, Image
        /// through Link.
        /// </summary>
        public const string IMAGE = "image";
        public const string TEXT = "text";
        public const string VIDEO = "video";
        public const string LINK = "link";

        public const int LOG_KEEP_DURATION = 30;
    }

    public enum GeometryType
    {
        None = 0,
        Point = 1,
        Line = 2,
        Polygon = 3
    }

    /// <summary>
    /// Has no zero member, so default(MeasurementUnitType) is 0 and matches neither Metric nor
    /// Imperial; the same holds for MeasurementUnitCategory.
    /// </summary>
    public enum MeasurementUnitType { Metric = 1, Imperial = 2 }

    public enum MeasurementUnitCategory
    {
        Meter = 1,
        Centimeter = 2,
        Feet = 3,
        Inch = 4,
    }

    public enum MeasureType
    {
        None = 0,
        Distance = 1,
        Area = 2
    }

    public enum LoadingMode
    {
        None = 0,
        Normal = 1,
        Rotating = 2
    }

    public enum LCCMode
    {
        None = 0,
        Normal = 1,
        Transition = 2
    }

    /// <summary>
    /// Values are sparse, so casting an int from 2 to 7, or from 11 to 98, gives no named member.
    /// </summary>
    public enum UISortingLayer
    {
        None = 0,
        Normal = 1,

        TitleBar = 8,
        ToolBar = 9,

        Loading = 10,
        MessageBox = 99,
        Cursor = 100
    }

    public enum MessageBoxType
    {
        None = 0,
        OK = 1,
        Whether = 2,
        Prompt = 3
    }

    public enum DirectionType
    {
        None = 0,
        Forward = 1,
        Back = 2,
        Left = 3,
        Right = 4,
        Up = 5,
        Bottom = 6
    }

    /// <summary>
    /// None is -1 and SelfMode is 0, so default(PerspectiveType) and an unassigned field are
    /// SelfMode, not None.
    /// </summary>
    public enum PerspectiveType
    {
        None = -1,
        SelfMode = 0,
        PivotMode = 1,
        Avatar = 2
    }


    /// <summary>
    /// Values are 5, 6 and 8 with gaps, so casting 7 gives no named member.
    /// </summary>
    public enum LayerType
    {
        None = 0,
        UI = 5,
        Player = 6,
        Model = 8
    }

    /// <summary>
    /// Members take implicit values 0 to 8, column by column from Left to Right and Top to Bottom
    /// within each, so value = column * 3 + row; CenterBottom is 1 * 3 + 2 = 5.
    /// </summary>
    public enum PivotType
    {
        LeftTop = 0,
        LeftMiddle,
        LeftBottom,

        CenterTop,
        CenterMiddle,
        CenterBottom,

        RightTop,
        RightMiddle,
        RightBottom
    }

    public enum IconCategory
    {
        None = 0,
        Image = 1,
        Text = 2,
        Video = 3,
        Link = 4
    }

    /// <summary>
    /// Unknown is -1, so default(RenderQualityType) is Performance; BalanceLow and BalanceHigh are
    /// 3 and 4, numbered after Ultra.
    /// </summary>
    public enum RenderQualityType { Unknown = -1, Performance = 0, Balance = 1, Ultra = 2, BalanceLow = 3, BalanceHigh = 4 }

    public enum RelationType { None = 0, Master = 1, Slave = 2}

    public enum RotateDirection
    {
        None = 0,
        Clockwise = 1,
        Anticlockwise = 2
    }

    /// <summary>
    /// Value 1 has no member, so casting 1 gives an unnamed TransitionStatus.
    /// </summary>
    public enum TransitionStatus { None =0, View=2}

    // mark
    public enum MarkType
    {
        None = 0,
        View = 1
    }

    public enum ClipCategory
    {
        None = 0,
        Inner = 1,
        Outer = 2,
        Smear = 3 // 涂抹
    }
}
