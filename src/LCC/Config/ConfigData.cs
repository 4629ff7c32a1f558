/*
 * Loads and saves application settings as JSON in a file named config.ini under Unity's persistent
 * data path, through a lazily created shared instance. On first access, GetConfigData moves a
 * config.ini found in the application's base directory into the persistent location, then
 * deserializes it and fills a missing lccInfo or sceneHistoryInfo with new objects. SaveConfigData
 * stamps the version constants and the current CPU and GPU description before writing.
 * NeedReProfileBenchmark compares those stamps with the running machine.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using DordaTra.LCC.UI.Model;

namespace DordaTra.LCC.Config
{
    [Serializable]
    public class ConfigData
    {
        private const string CONFIG_FILE_NAME = "config.ini";
        private static ConfigData _instance;
        /// <summary>
        /// The instance is built on first read. GetConfigData returns an object on every path, so
        /// Instance is not null afterwards.
        /// </summary>
        public static ConfigData Instance => _instance ??= GetConfigData();
        public bool isOversea;
        public bool debug { get; set; }
        public LCCInfo lccInfo { get; set; }
        public SceneHistoryInfo sceneHistoryInfo { get; set; }

        public static ConfigData GetConfigData()
        {
            string deskTopPath = Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).FullName, CONFIG_FILE_NAME);
            string persistentPath = Path.Combine(Application.persistentDataPath, CONFIG_FILE_NAME);
            
            // copy config.ini from deskTopPath to persistentDataPath
            try
            {
                if (File.Exists(deskTopPath))
                {
                    // If a persistent copy already exists, it wins: the base-directory file is
                    // deleted without being copied over it.
                    if (!File.Exists(persistentPath))
                    {
                        Debugger.Log("move config " + deskTopPath + " to " + persistentPath);
                        File.Copy(deskTopPath, persistentPath, true);
                    }
                    // The delete runs whether or not a copy was made. A failed copy or delete is
                    // logged and parsing still goes ahead.
                    File.Delete(deskTopPath);
                }
            }
            catch (Exception ex)
            {
                Debugger.LogError("move config " + deskTopPath + " to " + persistentPath + " fail!");
                Debugger.LogException(ex);
            }
            
            // parse
            try
            {
                Debugger.Log("GetConfigData path: " + persistentPath);
                if (File.Exists(persistentPath))
                {
                    var content = File.ReadAllText(persistentPath);
                    // If the content deserializes to null, the lccInfo access below throws. The
                    // catch then logs it and the method falls through to the defaults.
                    var info = JsonConvert.DeserializeObject<ConfigData>(content);
                    // These fill-ins let callers such as SaveConfigData and NeedReProfileBenchmark
                    // dereference both members without null checks.
                    if (info.lccInfo == null) info.lccInfo = new LCCInfo();
                    if (info.sceneHistoryInfo == null) info.sceneHistoryInfo = new SceneHistoryInfo();
                    return info;
                }
            }
            catch (Exception ex)
            {
                Debugger.LogError("read config " + persistentPath + " fail!");
                Debugger.LogException(ex);
            }

            // This is reached when the persistent file is missing, unreadable or unparsable.
            return new ConfigData()
            {
                lccInfo = new LCCInfo(),
                sceneHistoryInfo = new SceneHistoryInfo(),
            };
        }

        /// <summary>
        /// Serializes Instance, creating it first if needed. Any exception is logged and gives
        /// false.
        /// </summary>
        public static bool SaveConfigData()
        {
            string path = Path.Combine(Application.persistentDataPath, CONFIG_FILE_NAME);
            Debugger.Log("SaveConfigData path: " + path);
            try
            {
                Instance.sceneHistoryInfo.version = SceneHistoryInfo.VERSION;
                // lccInfo
                Instance.lccInfo.version = LCCInfo.VERSION;
                // The format must match the string rebuilt in NeedReProfileBenchmark. For example,
                // processorType "X" with 8 cores is stored as "X [8 cores]".
                Instance.lccInfo.cpu = SystemInfo.processorType + " [" + SystemInfo.processorCount.ToString() + " cores]";
                Instance.lccInfo.gpu = SystemInfo.graphicsDeviceName;
                string content = JsonConvert.SerializeObject(Instance);
                File.WriteAllText(path, content);
                return true;
            }
            catch (Exception ex)
            {
                Debugger.LogError("write config " + path + " fail!");
                Debugger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Returns true if the stored version is empty or not LCCInfo.VERSION, or if the stored CPU
        /// or GPU string differs from this machine's. It returns false only after a save with the
        /// current VERSION on matching hardware. It dereferences lccInfo, which GetConfigData
        /// always sets.
        /// </summary>
        public bool NeedReProfileBenchmark()
        {
            if (string.IsNullOrEmpty(lccInfo.version) || lccInfo.version != LCCInfo.VERSION)
            {
                return true;
            }
            
            if (lccInfo.cpu != SystemInfo.processorType + " [" + SystemInfo.processorCount.ToString() + " cores]")
            {
                return true;
            }
            
            if (lccInfo.gpu != SystemInfo.graphicsDeviceName)
            {
                return true;
            }

            return false;
        }
    }
    
    [Serializable]
    public class LCCInfo
    {
        /// <summary>
        /// This value is stamped on save and compared in NeedReProfileBenchmark. Changing it makes
        /// every earlier saved config report that a reprofile is needed.
        /// </summary>
        public const string VERSION = "1.0.0";
        
        public string version;
        public string cpu;
        public string gpu;
        public bool isDetailsRendering;
        public bool isCollision;
        public bool acquisitionTrajectory;
        public bool proMeasureData;
        /// <summary>
        /// 行走速度
        /// </summary>
        public float movingSpeed;
        /// <summary>
        /// 身高
        /// </summary>
        public float height;
        /// <summary>
        /// 环境数据
        /// </summary>
        public bool environmentDataEnable = true;
        public bool crackArtifactRepair;
        /// <summary>
        /// Json.NET constructs the object before populating it, so these initializers also survive
        /// for keys absent from the file.
        /// </summary>
        public bool showGridPlane = true;
        public float translationSpeed = 0.12f;
        public int renderQuality = 1;
        public int measurementUnitType = 1;
        public int measurementUnitCategory = 1; 
        public int graphicApiType = 18;
    }
}
