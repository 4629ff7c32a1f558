/*
 * Holds one measurement: its type, stored as the strings "distance" or "area" and mapped to
 * MeasureType, its group, its points and a list of per-index text descriptions. Descriptions are
 * keyed by their index field. Adding replaces the first entry with the same index instead of
 * appending, and removing deletes only the first match. A null list is treated like an empty one
 * and is created on the first add.
 */
using System.Collections.Generic;
using DordaTra.LCC.App;

namespace DordaTra.LCC.Model
{
    public class MeasureData
    {
        public string type { get; set; }
        public int group;
        public string description;
        public List<float[]> pos;
        public List<Description> descriptions;

        public MeasureType GetMeasureType()
        {
            // A null or unrecognised type string gives MeasureType.None.
            switch (type)
            {
                case "distance":
                    return MeasureType.Distance;
                case "area":
                    return MeasureType.Area;
                default:
                    return MeasureType.None;
            }
        }

        /// <summary>
        /// None and any other value leave type unchanged, so this method cannot clear a type.
        /// </summary>
        public void SetMeasureType(MeasureType measureType)
        {
            switch (measureType)
            {
                case MeasureType.Distance:
                    type = "distance";
                    break;
                case MeasureType.Area:
                    type = "area";
                    break;
                default:
                    break;
            }
        }

        #region measure descriptions
        
        [System.Serializable]
        public struct Description
        {
            public int index { get; set; }
            public string content { get; set; }
        }

        public Description GetDescription(int index)
        {
            // A missing index returns a default Description with index 0 and null content. Callers
            // cannot tell this apart from a stored entry with those same values.
            if (descriptions == null || descriptions.Count == 0) return new Description();
            foreach (Description desc in descriptions)
            {
                if (desc.index == index) return desc;
            }
            
            return new Description();
        }

        /// <summary>
        /// For example, with entries for indexes 1 and 3, adding index 3 overwrites it in place,
        /// while adding index 2 appends it at the end. The list is therefore kept in insertion
        /// order, not sorted by index.
        /// </summary>
        public void AddOrReplaceDescription(Description description)
        {
            if (descriptions == null)
            {
                descriptions = new List<Description>();
                descriptions.Add(description);
                return;
            }
            
            if (descriptions.Count == 0)
            {
                descriptions.Add(description);
                return;
            }
            
            int existIndex = -1;
            for (int i = 0, l = descriptions.Count; i < l; i++)
            {
                if (descriptions[i].index != description.index) continue;
                existIndex = i;
                break;
            }

            if (existIndex >= 0)
            {
                descriptions[existIndex] = description;
                return;
            }
            
            descriptions.Add(description);
        }
        
        public void RemoveDescription(int index)
        {
            if (descriptions == null || descriptions.Count == 0) return;
            
            int existIndex = -1;
            for (int i = 0, l = descriptions.Count; i < l; i++)
            {
                if (descriptions[i].index != index) continue;
                existIndex = i;
                break;
            }
            
            if (existIndex >= 0)
            {
                descriptions.RemoveAt(existIndex);
            }
        }

        /// <summary>
        /// The list instance is kept and emptied. A null list stays null.
        /// </summary>
        public void ResetDescriptions()
        {
            if (descriptions == null || descriptions.Count == 0) return;
            
            descriptions.Clear();
        }
        #endregion
    }
}
