/*
 * Loads an optional JSON settings file named extra.cfg from a scene directory into a lazily
 * created shared instance, and keeps the parsed data until it is cleared. TryLoadExtraConfigData
 * both stores the result on the instance and returns it through its out parameter.
 * ClearExtraConfigData drops the data so a later scene does not see the previous one. A field
 * absent from the JSON keeps its initializer of -1 or float.MinValue, which readers can tell apart
 * from a value that was set.
 */
using System;
using System.IO;
using UnityEngine;

namespace DordaTra.LCC.Model
{
    public class ExtraConfig
    {
        private const string EXTRA_CONFIG_FILE_NAME = "extra.cfg";
        private static ExtraConfig _instance;
        public static ExtraConfig Instance
        {
            get 
            {
                if(_instance==null)
                {
                    _instance = new ExtraConfig();
                }
                return _instance;
            }
        }


        private ExtraConfigData _extraConfigData;
        /// <summary>
        /// 拓展配置文件内容
        /// </summary>
        public ExtraConfigData ExtraConfigData { get => _extraConfigData; private set => _extraConfigData = value; }


        public bool TryLoadExtraConfigData(string dir, out ExtraConfigData extraConfigData)
        {
            var extraConfigPath = Path.Combine(dir, EXTRA_CONFIG_FILE_NAME);
            try
            {
                // A missing file returns false without logging. Any failure, including one thrown
                // while parsing, leaves ExtraConfigData holding whatever it held before.
                if (File.Exists(extraConfigPath))
                {
                    string str = File.ReadAllText(extraConfigPath);
                    // A file whose whole content is JSON null deserializes to null, and the method
                    // still returns true with a null result.
                    ExtraConfigData = Newtonsoft.Json.JsonConvert.DeserializeObject<ExtraConfigData>(str);
                    extraConfigData = ExtraConfigData;
                    Debugger.LogGreen("载入extra config " + extraConfigPath + " 成功！");
                    return true;
                }
            }
            catch (Exception e)
            {
                Debugger.LogError("read extra config " + extraConfigPath + " fail!");
                Debugger.LogException(e);
            }
            // Reached when the file is absent or reading it threw.
            extraConfigData = null;
            return false;
        }

        /// <summary>
        /// 清除上一个场景的拓展配置数据
        /// </summary>
        public void ClearExtraConfigData()
        {
            // The next TryLoadExtraConfigData call that finds a file sets the data again.
            _extraConfigData = null;
        }

    }

    public class ExtraConfigData
    {
        public string versoin;
        
        public bool allRender;
        /// <summary>
        /// The count fields and the LOD fields default to -1, so a file that omits them can be
        /// detected.
        /// </summary>
        public int allRenderSplatsCount = -1;
        public int blockMaxSplatsCount = -1;
        public int blockMaxDistance = -1;


        public int startLOD = -1;
        public int endLOD = -1;

        public bool VSync;
        
        /// <summary>
        /// 射线检测的范围
        /// </summary>
        public float raycastRadius = float.MinValue;

        /// <summary>
        /// 射线检测的距离
        /// </summary>
        public float raycastDistance = float.MinValue;

    }
 
}
