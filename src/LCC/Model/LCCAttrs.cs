/*
 * Defines the data model for a scene: metadata, transforms, content blocks, model assets,
 * measurements and annotation marks, plus helpers that edit those lists in place. The list-backed
 * collections models, measure and marks start null and are created by their add methods, so every
 * reader here checks for null first. Model assets are matched by string id, measurements by group
 * number and marks by integer id. Each lookup scans linearly and acts on the first match only.
 * ClipBox converts its packed float array into a transform matrix.
 */
using System.Collections.Generic;
using UnityEngine;
using DordaTra.LCC.App;

namespace DordaTra.LCC.Model
{
    public class LCCAttrs
    {
        public PoseInfo poses; //解压后多个点的数据记录信息
        #region lcc基础
        public string version { get; set; } //lcc版本
        public string name { get; set; } // 场景名 
        public string thumbnail { get; set; } // 缩略图
        public string guid { get; set; } // guid
        public string description { get; set; } // 场景介绍
        public string createTime { get; set; } // 创建时间
        public string modifyTime { get; set; } // 最近修改时间
        public bool sceneModified { get; set; } //场景是否修改
        public SpawnPoint spawnPoint { get; set; } //默认出生点
        public RoleInfo role { get; set; } //人物信息
        public SceneTransform transform { get; set; } //场景变换
        #endregion
        #region 内容控制
        public SkyBox skyBox { get; set; } // 天空盒
        public MiniMap miniMap { get; set; } //小地图
        public POI poi { get; set; } //兴趣点
        public Trigger trigger { get; set; } //触发器            
        public MarkInfo annotation { get; set; } //标记点
        public Barrier barrier { get; set; } //碰撞体
        public Collider collider { get; set; } //碰撞体
        public ClipBox clipBox { get; set; } //裁剪盒
        #endregion
        #region 模型资产列表
        public List<ModelAsset> models { get; set; } //模型资产

        /// <summary>
        /// 新增模型资产
        /// </summary>
        /// <param name="modelAsset"></param>
        /// <returns></returns>
        public bool AddModelAsset(ModelAsset modelAsset)
        {
            // Only a null asset is rejected. Ids are not checked for duplicates, so if the same id
            // is added twice, GetModelAsset and DeleteModelAsset reach only the first one.
            if (modelAsset == null)
            {
                return false;
            }
            if (models == null)
            {
                models = new List<ModelAsset>() { modelAsset };
                return true;
            }
            models.Add(modelAsset);
            return true;
        }

        /// <summary>
        /// 删除模型资产
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool DeleteModelAsset(string id)
        {
            // Removes at most the first asset with a matching id, and returns true whether or not
            // anything was removed. A null or empty id removes nothing.
            if (models != null && models.Count > 0 && !string.IsNullOrEmpty(id))
            {
                var idx = -1;
                for (int i = 0, length = models.Count; i < length; i++)
                {
                    if (models[i].id == id)
                    {
                        idx = i;
                        break;
                    }
                }
                if (idx >= 0)
                {
                    models.RemoveAt(idx);
                }
            }
            return true;
        }

        /// <summary>
        /// 获取模型资产
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ModelAsset GetModelAsset(string id)
        {
            // The id is not validated. A null id matches the first asset whose id is also null.
            if (models!=null&&models.Count > 0) 
            {
                foreach (ModelAsset modelAsset in models)
                {
                   if(modelAsset.id== id)
                    {
                        return modelAsset;
                    }
                }              
            }
            return null;
        }
        #endregion

        #region 测量数据

        public List<MeasureData> measure { get; set; } //测量数据

        /// <summary>
        /// 根据数据组获取测量数据
        /// </summary>
        /// <param name="groupIndex"></param>
        /// <returns></returns>
        public MeasureData GetMeasureDataByGroupIndex(int groupIndex)
        {
            // Returns the first entry whose group equals groupIndex, or null when there is none or
            // the list is empty.
            if (this.measure == null || this.measure.Count == 0)
            {
                return null;
            }

            for (int i = 0, length = this.measure.Count; i < length; i++)
            {
                MeasureData measureData = this.measure[i];
                if (measureData.group == groupIndex)
                {
                    return measureData;
                }
            }

            return null;
        }

        /// <summary>
        /// 递增或替换分享数据数据
        /// </summary>
        /// <param name="target"></param>
        /// <param name="forceAdd">是否强制递增</param>
        public void AddOrReplaceMeasureData(MeasureData target, bool forceAdd = false)
        {
            // The first entry creates the list, and forceAdd makes no difference in that case.
            if (this.measure == null)
            {
                this.measure = new List<MeasureData>();

                this.measure.Add(target);
                return;
            }
            // With forceAdd, target is appended even when its group already exists, so group
            // lookups and removals afterwards reach only the earliest entry.
            if (forceAdd)
            {
                this.measure.Add(target);
                return;
            }

            int foundIndex = -1;
            for (int i = 0, length = this.measure.Count; i < length; i++)
            {
                if (this.measure[i].group == target.group)
                {
                    foundIndex = i;
                    break;
                }
            }
            // Replacement removes the old entry and appends the new one, so order changes. For
            // example, groups [0,1,2] with a new group 1 become [0,2,1].
            if (foundIndex >= 0)
            {
                this.measure.RemoveAt(foundIndex);
            }
            this.measure.Add(target);
        }

        /// <summary>
        /// 根据数据组删除测量数据
        /// </summary>
        /// <param name="groupIndex"></param>
        public void RemoveMeasureDataByGroupIndex(int groupIndex)
        {
            // Removes only the first entry with that group. A second entry left by forceAdd stays
            // in the list.
            if (this.measure == null || this.measure.Count == 0)
            {
                return;
            }

            int foundIndex = -1;
            for (int i = 0, length = this.measure.Count; i < length; i++)
            {
                if (this.measure[i].group == groupIndex)
                {
                    foundIndex = i;
                    break;
                }
            }
            if (foundIndex >= 0)
            {
                this.measure.RemoveAt(foundIndex);
            }
        }
        /// <summary>
        /// 获取所有测量数据
        /// </summary>
        /// <returns></returns>
        public List<MeasureData> GetAllMeasureData()
        {
            // Returns null instead of an empty list. Otherwise it returns the live list itself, so
            // a caller that changes it changes this object.
            if (this.measure == null || this.measure.Count == 0)
            {
                return null;
            }
            return this.measure;
        }
        /// <summary>
        /// 根据测量类型获取测量数据
        /// </summary>
        /// <param name="measureType"></param>
        /// <returns></returns>
        public List<MeasureData> GetMeasureDataByType(MeasureType measureType)
        {
            // Returns null when there is no data at all, but an empty list when data exists and
            // none matches, so callers must handle both cases. Each entry's type comes from its
            // GetMeasureType.
            if (this.measure == null || this.measure.Count == 0)
            {
                return null;
            }

            List<MeasureData> list = new List<MeasureData>();
            MeasureData measureData;
            for (int i = 0, length = this.measure.Count; i < length; i++)
            {
                measureData = this.measure[i];
                if (measureData.GetMeasureType() == measureType)
                {
                    list.Add(measureData);
                }
            }
            return list;
        }


        /// <summary>
        /// 获取当前当前组索引
        /// </summary>
        /// <returns></returns>
        public int GetCurrentGroupIndex()
        {
            // Returns the largest group number, or -1 when there is none. For example, groups
            // [0,3,1] give 3. Entries with negative groups never raise the result above -1.
            int maxIndex = -1;
            if (this.measure == null || this.measure.Count == 0)
            {
                return maxIndex;
            }

            MeasureData measureData;
            for (int i = 0, length = this.measure.Count; i < length; i++)
            {
                measureData = this.measure[i];
                if (maxIndex < measureData.group)
                {
                    maxIndex = measureData.group;
                }
            }

            return maxIndex;
        }

        #endregion

        /// <summary>
        /// 发布地址
        /// 
        /// 上传成功后，再加数据的时候需要判断是否已发布数据更新new
        /// </summary>
        public string publishUrl { get; set; } 
    }

    /// <summary>
    /// Vectors are stored as plain float arrays, and nothing here checks their length.
    /// </summary>
    public class SpawnPoint
    {
        public float[] position;
        public float[] rotation;
    }
    public class RoleInfo
    {
        public float[] position;
        public float[] rotation;
        public float[] cameraPosition;
        public float[] cameraRotation;
    }
    public class SceneTransform
    {
        public float[] position;
        public float[] rotation;
        public float[] scale;
    }
    public class SkyBox
    {
    }
    public class MiniMap
    {
    }
    public class POI
    {
    }

    [System.Serializable]
    public class MarkInfo
    {
        /// <summary>
        /// Stays null until the first AddMarkData. Order matters, because GetNextId reads only the
        /// last element.
        /// </summary>
        public List<MarkData> marks { get; set; }

        /// <summary>
        /// 获取下一标记点索引
        /// 
        /// 没有时返回1开始，依次递增
        /// </summary>
        /// <returns></returns>
        public int GetNextId()
        {
            // Uses the last mark's id plus one, not the largest id. For example, ids [5,2] give 3.
            // A null or empty list starts numbering at 1.
            if (marks == null || marks.Count == 0)
            {
                return 1;
            }

            return marks[marks.Count - 1].id + 1;
        }

        /// <summary>
        /// 获取标记点数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public MarkData GetMarkData(int id)
        {
            // Returns the first mark with that id, or null when the list is null or no mark
            // matches.
            if (marks == null)
            {
                return null;
            }

            for (int i = 0, length = marks.Count; i < length; i++)
            {
                MarkData item = marks[i];
                if (item.id == id)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// 添加标记点
        /// </summary>
        /// <param name="markData"></param>
        public void AddMarkData(MarkData markData, int index = -1)
        {
            // A null mark is ignored.
            if (markData == null)
            {
                return;
            }

            if (marks == null)
            {
                marks = new List<MarkData>();
            }

            // An index that is negative, or at or beyond Count, appends. For example, with three
            // marks, index 1 makes the new mark second, while index 3 or -1 makes it last.
            if (index < 0 || index >= marks.Count)
            {
                marks.Add(markData);
            }
            else
            {
                marks.Insert(index, markData);
            }
        }

        /// <summary>
        /// 移除标记点
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool RemoveMarkData(int id)
        {
            // Same removal, with the former position discarded.
            return RemoveMarkData(id, out _);
        }
        /// <summary>
        /// 移除标记点
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool RemoveMarkData(int id, out int index)
        {
            // index reports where the removed mark sat, in a form that AddMarkData's index
            // parameter can take to put it back in the same place. It stays -1 when nothing was
            // removed.
            index = -1;

            if (marks == null)
            {
                return false;
            }

            int foundIndex = -1;
            for (int i = 0, length = marks.Count; i < length; i++)
            {
                if (marks[i].id == id)
                {
                    foundIndex = i;
                    break;
                }
            }

            if (foundIndex >= 0)
            {
                index = foundIndex;
                marks.RemoveAt(foundIndex);
                return true;
            }
            return false;
        }
    }

    [System.Serializable]
    public class MarkData
    {
        /// <summary>
        /// id
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 标记点世界坐标
        /// </summary>
        public float[] markPosition { get; set; }
        /// <summary>
        /// 摄像机世界位置
        /// </summary>
        public float[] viewPosition { get; set; }
        /// <summary>
        /// 摄像机世界的四元数 格式为x,y,z,w
        /// 和viewEuler字段二选一即可
        /// </summary>
        public float[] viewRotation { get; set; }
        /// <summary>
        /// 相机的欧拉角 x,y,z
        /// 和viewRotation字段二选一即可
        /// </summary>
        public float[] viewEuler { get; set; }
        /// <summary>
        /// 摄像机的forward
        /// </summary>
        public float[] viewForward { get; set; }
        /// <summary>
        /// 摄像机的up
        /// </summary>
        public float[] viewUp { get; set; }

        /// <summary>
        /// 标注标题
        /// </summary>
        public string title { get; set; }
        /// <summary>
        /// 标注描述
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// 外链标题
        /// </summary>
        public string linkTitle { get; set; }
        /// <summary>
        /// 外链跳转
        /// </summary>
        public string link { get; set; }
        /// <summary>
        /// 图标载体类型
        /// "image"|"text"|"video"|"link"
        /// 
        /// 这个字段可以删掉，但是由于历史文件数据有这个字段，所以暴露下
        /// </summary>
        public string icon { get; set; }
        /// <summary>
        /// 标注媒体
        /// </summary>
        public MediaItem[] medias { get; set; }

        /// <summary>
        /// Returns null for a null or empty medias array.
        /// </summary>
        public MediaItem GetFirstMediaItem()
        {
            if (medias == null || medias.Length == 0)
            {
                return null;
            }

            return medias[0];
        }


        /// <summary>
        /// icon载体类型
        /// </summary>
        /// <returns></returns>
        public IconCategory GetIconCategory()
        {
            // An explicit icon string decides first. Otherwise the category is inferred in this
            // order: a non-empty link gives Link, a first media of type "video" gives Video, any
            // other first media gives Image, and no media gives Text. For example, icon null, no
            // link, and medias of image then video give Image, because only the first item is
            // inspected.
            switch (icon)
            {
                case "image": return IconCategory.Image;
                case "text": return IconCategory.Text;
                case "video": return IconCategory.Video;
                case "link": return IconCategory.Link;
            }

            if (!string.IsNullOrEmpty(link))
            {
                return IconCategory.Link;
            }

            var firstItem = GetFirstMediaItem();

            if (firstItem != null)
            {
                if (firstItem.mediaType == "video")
                {
                    return IconCategory.Video;
                }

                return IconCategory.Image;
            }

            return IconCategory.Text;
        }

        /// <summary>
        /// 设置icon类型
        /// </summary>
        /// <param name="iconCategory"></param>
        public void SetIconCategory(IconCategory iconCategory)
        {
            // Writes the same strings that GetIconCategory matches first, so a set category reads
            // back unchanged. Any other enum value leaves icon as it was.
            switch (iconCategory)
            {
                case IconCategory.Image: icon = "image"; break;
                case IconCategory.Text: icon = "text"; break;
                case IconCategory.Video: icon = "video"; break;
                case IconCategory.Link: icon = "link"; break;
            }
        }

    }

    /// <summary>
    /// MarkData.GetIconCategory compares mediaType only with "video", so any other value counts as
    /// an image there.
    /// </summary>
    [System.Serializable]
    public class MediaItem
    {
        /// <summary>
        /// 	媒体名称
        /// </summary>
        public string mediaName { get; set; }
        /// <summary>
        /// 媒体类型，视频or图片 //"image"|"video"
        /// </summary>
        public string mediaType { get; set; }

        /// <summary>
        /// 媒体路径
        /// </summary>
        public string path { get; set; }
    }

    public class Trigger
    {
    }
    public class Barrier
    {
        /// <summary>
        /// One float array per point. Their length is not checked here.
        /// </summary>
        public List<float[]> position;
    }
    public class Collider
    {
        public SimpleMesh simpleMesh;
    }

    public class SimpleMesh
    {
        public string type;
        public string path;
    }

    public class ClipBox
    {
        /// <summary>
        /// type:类型box表示为包围盒，其他格式均为不支持自定义类型，需要忽略该ClipBox数据，以保证兼容性。
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 裁剪类型 out表示外部裁剪，in表示内部裁剪
        /// </summary>
        public string clipType{ get; set; }

        /// <summary>
        /// pos向量[3], scal向量[3], rot四元数[4]  合成一个 float[10]
        /// </summary>
        public float[] obb { get; set; }

        /// <summary>
        /// obb is read as position at 0-2, scale at 3-5, and rotation as quaternion x,y,z,w at 6-9,
        /// matching Unity's Quaternion constructor order. Any type other than "box", or a null obb,
        /// returns Matrix4x4.zero. An array shorter than ten elements throws.
        /// </summary>
        public Matrix4x4 GenerateTRS()
        {
            switch (type)
            {
                case "box":
                    if (obb != null)
                    {
                        Vector3 position = new Vector3(obb[0], obb[1], obb[2]);
                        Vector3 scale = new Vector3(obb[3], obb[4], obb[5]);
                        Quaternion rotation = new Quaternion(obb[6], obb[7], obb[8], obb[9]);
                        return Matrix4x4.TRS(position, rotation, scale);
                    }
                    break;
                default:
                    return Matrix4x4.zero;
            }
            return Matrix4x4.zero;
        }
    }


    /// <summary>
    /// 模型资产 暂时只支持gltf，glb格式模型
    /// </summary>
    public class ModelAsset
    {
        /// <summary>
        /// 基于场景guid 生成
        /// </summary>
        public string id { get; set; }
        public string name { get; set; }
        public string displayName { get; set; }
        /// <summary>
        /// position, rotation and scale are raw float arrays, and their length is not checked here.
        /// </summary>
        public float[] position { get; set; }
        /// <summary>
        /// 欧拉角
        /// </summary>
        public float[] rotation { get; set; }
        public float[] scale { get; set; }
        /// <summary>
        /// "urlPath" 对应一定是有path字段。
        /// </summary>
        public string type { get; set; }
        // "DataPath|BuildInType|urlPath"
        public string path { get; set; }
    }
}
