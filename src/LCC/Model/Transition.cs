/*
 * Models linked spaces. LCCTransition keeps a list of LCCTransitionSpace entries identified by
 * guid, each tagged master or slave and holding Link records that join two spaces by guid, with a
 * position and view pose for each side. After every add the container re-sorts so masters come
 * first, and it offers lookup, replacement and removal by guid. Removing a space also strips its
 * links from the spaces at either end. Link.GetDoor turns one side of a link into a Door seen from
 * a given space.
 */
using System.Collections.Generic;
using UnityEngine;
using DordaTra.LCC.App;

namespace DordaTra.LCC.Model
{
    public class LCCTransition
    {
        public List<LCCTransitionSpace> transitions { get; set; }

        #region lcc transition
        
        /// <summary>
        /// The loop scans every entry instead of reading index 0. A list assigned directly, for
        /// example by deserialization, is not sorted.
        /// </summary>
        public LCCTransitionSpace GetMasterTransitionSpace()
        {
            if (transitions == null || transitions.Count == 0) return null;
            for (int i = 0, l = transitions.Count; i < l; i++)
            {
                LCCTransitionSpace transition = transitions[i];
                if (transition.GetRelationType() != RelationType.Master) continue;
                return transition;
            }
            
            return null;
        }
        
        /// <summary>
        /// Returns the first match. Duplicate guids are possible after a forceAdd.
        /// </summary>
        public LCCTransitionSpace GetTransitionSpace(string guid)
        {
            if (transitions == null || transitions.Count == 0) return null;
            for (int i = 0, l = transitions.Count; i < l; i++)
            {
                LCCTransitionSpace transitionSpace = transitions[i];
                if (transitionSpace.guid != guid) continue;
                return transitionSpace;
            }
            
            return null;
        }

        public bool ExistTransitionSpace(string guid)
        {
            if (transitions == null || transitions.Count == 0) return false;
            for (int i = 0, l = transitions.Count; i < l; i++)
            {
                LCCTransitionSpace transitionSpace = transitions[i];
                if (transitionSpace.guid != guid) continue;
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// Without forceAdd, the first entry with the same guid is removed and the target is
        /// appended, so a replaced space moves to the end before sorting. List.Sort is not stable,
        /// so non-master entries may change their relative order after any add.
        /// </summary>
        public void AddOrReplaceTransitionSpace(LCCTransitionSpace target, bool forceAdd = false)
        {
            if (transitions == null)
            {
                transitions = new List<LCCTransitionSpace>();
                transitions.Add(target);
                transitions.Sort(Sorting);
                return;
            }

            // forceAdd skips the guid check, so duplicate guids can exist. Later lookups return
            // whichever comes first.
            if (forceAdd)
            {
                transitions.Add(target);
                transitions.Sort(Sorting);
                return;
            }

            int existIndex = -1;
            for (int i = 0, l = transitions.Count; i < l; i++)
            {
                if (transitions[i].guid != target.guid) continue;
                existIndex = i;
                break;
            }

            if (existIndex >= 0)
            {
                transitions.RemoveAt(existIndex);
            }
            
            transitions.Add(target);
            
            transitions.Sort(Sorting);
        }
        
        /// <summary>
        /// Comparer that puts the master first. Two masters, and two non-masters, compare as equal.
        /// </summary>
        private static int Sorting(LCCTransitionSpace x, LCCTransitionSpace y)
        {
            if (x.GetRelationType() == RelationType.Master)
            {
                return y.GetRelationType() == RelationType.Master ? 0 : -1;
            }

            if (y.GetRelationType() == RelationType.Master)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Removes the first space with this guid, then passes each of its links to
        /// RemoveTransitionLinkData. That method strips the link from the other endpoints still in
        /// the list. The removed space has already left transitions, so its own links list is left
        /// intact.
        /// </summary>
        public void RemoveTransitionSpace(string guid)
        {
            if (transitions == null || transitions.Count == 0) return;

            int existIndex = -1;
            for (int i = 0, l = transitions.Count; i < l; i++)
            {
                if (transitions[i].guid != guid) continue;
                existIndex = i;
                break;
            }
            
            if (existIndex >= 0)
            {
                LCCTransitionSpace currentTransition = transitions[existIndex];
                transitions.RemoveAt(existIndex);

                List<Link> links = currentTransition.links;
                if (links != null && links.Count > 0)
                {
                    for (int i = 0, l = currentTransition.links.Count; i < l; i++)
                    {
                        Link link = currentTransition.links[i];
                        RemoveTransitionLinkData(link.from, link.to);
                    }
                }
            }
        }
        
        /// <summary>
        /// In each space whose guid equals fromGuid or toGuid, removes the first link with exactly
        /// this from and to direction. For example, a link A→B stored in both A and B is removed
        /// from both by (A, B), but not by (B, A).
        /// </summary>
        public void RemoveTransitionLinkData(string fromGuid, string toGuid)
        {
            if (transitions == null || transitions.Count == 0) return;

            for (int i = 0, l = transitions.Count; i < l; i++)
            {
                LCCTransitionSpace transition = transitions[i];
                
                if (transition.guid != fromGuid && transition.guid != toGuid) continue;
                
                // inner relation
                List<Link> links = transition.links;
                if (links == null || links.Count == 0) continue;

                int existIndex = -1;
                for (int j = 0, m = transition.links.Count; j < m; j++)
                {
                    Link link = transition.links[j];
                    if (link.from != fromGuid || link.to != toGuid) continue;
                    existIndex = j;
                    break;
                }

                if (existIndex >= 0)
                {
                    transition.links.RemoveAt(existIndex);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any space has a non-empty links list.
        /// </summary>
        public bool AnyLinkExist()
        {
            if (transitions == null || transitions.Count == 0) return false;

            for (int i = 0, l = transitions.Count; i < l; i++)
            {
                LCCTransitionSpace transition = transitions[i];

                List<Link> links = transition.links;
                if (links == null || links.Count == 0) continue;

                return true;
            }

            return false;
        }
        #endregion
    }

    public class LCCTransitionSpace
    {
        public string type { get; set; }
        public string guid { get; set; }
        public string name { get; set; }
        public string lccFileName { get; set; }
        public string thumbnail { get; set; }
        public List<Link> links { get; set; }

        #region transition space

        /// <summary>
        /// A null or unrecognised type string gives RelationType.None.
        /// </summary>
        public RelationType GetRelationType()
        {
            switch (type)
            {
                case "master":
                    return RelationType.Master;
                case "slave":
                    return RelationType.Slave;
                default:
                    return RelationType.None;
            }
        }

        /// <summary>
        /// None leaves type unchanged.
        /// </summary>
        public void SetRelationType(RelationType relationType)
        {
            switch (relationType)
            {
                case RelationType.Master:
                    type = "master";
                    break;
                case RelationType.Slave:
                    type = "slave";
                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Links are matched by their from and to guids in that direction only. A replaced link
        /// moves to the end of the list, and forceAdd allows duplicates.
        /// </summary>
        public void AddOrReplaceLink(Link target, bool forceAdd = false)
        {
            if (links == null)
            {
                links = new List<Link>();
                links.Add(target);
                return;
            }

            if (forceAdd)
            {
                links.Add(target);
                return;
            }

            int existIndex = -1;
            for (int i = 0, l = links.Count; i < l; i++)
            {
                Link link = links[i];
                if (link.from != target.from || link.to != target.to) continue;
                existIndex = i;
                break;
            }

            if (existIndex >= 0)
            {
                links.RemoveAt(existIndex);
            }
            
            links.Add(target);
        }

        /// <summary>
        /// Matches a link stored in either direction. isFrom is false only when the stored link
        /// runs the other way: for a stored A→B, GetLink(B, A) returns it with isFrom false. isFrom
        /// is also true when nothing is found, so check the result for null.
        /// </summary>
        public Link GetLink(string from, string to, out bool isFrom)
        {
            isFrom = true;
            if (links == null || links.Count == 0) return null;

            for (int i = 0, l = links.Count; i < l; i++)
            {
                Link link = links[i];
                if (link.from == from && link.to == to)
                {
                    return link;
                }

                if (link.from == to && link.to == from)
                {
                    isFrom = false;
                    return link;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Returns the first link whose from guid matches; a space may hold several.
        /// </summary>
        public Link GetLinkByFrom( string _guid)
        {
            if (links == null || links.Count == 0) return null;

            for (int i = 0, l = links.Count; i < l; i++)
            {
                Link link = links[i];
                if (link.from == _guid)
                {
                    return link;
                }
            }
            
            return null;
        }
        
        public Link GetLinkByTo( string _guid)
        {
            if (links == null || links.Count == 0) return null;

            for (int i = 0, l = links.Count; i < l; i++)
            {
                Link link = links[i];
                if (link.to == _guid)
                {
                    return link;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Returns true if the guid appears at either end of any link.
        /// </summary>
        public bool AlreadyLinked(string _guid)
        {
            if (links == null || links.Count == 0) return false;

            for (int i = 0, l = links.Count; i < l; i++)
            {
                Link link = links[i];
                if (link.to == _guid || link.from == _guid)
                {
                    return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Removes the first link joining this space's guid and otherGuid, in either direction.
        /// </summary>
        public void RemoveLink(string otherGuid)
        {
            if (links == null || links.Count == 0) return;

            int existIndex = -1;
            for (int i = 0, l = links.Count; i < l; i++)
            {
                Link link = links[i];
                if (link.to == guid && link.from == otherGuid || link.from == guid && link.to == otherGuid)
                {
                    existIndex = i;
                    break;
                }
            }
            
            if (existIndex >= 0)
            {
                links.RemoveAt(existIndex);
            }
        }
        #endregion
    }

    public class Link : System.ICloneable
    {
        public string from { get; set; }
        public string fromName { get; set; }
        public float[] fromPosition { get; set; }
        public float[] fromViewPosition { get; set; }
        public float[] fromViewRotate { get; set; }
        public string to { get; set; }
        public string toName { get; set; }
        public float[] toPosition { get; set; }
        public float[] toViewPosition { get; set; }
        public float[] toViewRotate { get; set; }

        /// <summary>
        /// Builds a Door from the side of the link matching guid, with Door.to set to the opposite
        /// end. If from equals to, the from side is used. If guid matches neither side, a default
        /// Door with a null link is returned.
        /// </summary>
        public Door GetDoor(string guid)
        {
            if (guid == from)
            {
                return new Door
                {
                    guid = guid,
                    link = this,
                    to = to,
                    doorName = fromName,
                    position = fromPosition.ToVector3(),
                    viewPosition = fromViewPosition.ToVector3(),
                    viewRotate = fromViewRotate.ToQuaternion()
                };
            }
            
            if (guid == to)
            {
                return new Door
                {
                    guid = guid,
                    link = this,
                    to = from,
                    doorName = toName,
                    position = toPosition.ToVector3(),
                    viewPosition = toViewPosition.ToVector3(),
                    viewRotate = toViewRotate.ToQuaternion()
                };
            }

            return new Door();
        }
        
        /// <summary>
        /// The copy is shallow: the position and rotation arrays are shared with the original, so
        /// changing an element through the clone also changes it in the source.
        /// </summary>
        public object Clone()
        {
            return new Link
            {
                from = this.from, 
                fromName = this.fromName,
                fromPosition = this.fromPosition, 
                fromViewPosition = this.fromViewPosition, 
                fromViewRotate = this.fromViewRotate,
                to = this.to,
                toName = this.toName,
                toPosition = this.toPosition,
                toViewPosition = this.toViewPosition,
                toViewRotate = this.toViewRotate
            };
        }
    }
    
    /// <summary>
    /// One side of a Link as seen from the space named by guid. It holds the opposite space's guid
    /// in to and a reference back to the source link.
    /// </summary>
    public struct Door
    {
        public string guid;
        public Link link;
        public string to { get; set; }
        public string doorName;
        public Vector3 position;
        public Vector3 viewPosition { get; set; }
        public Quaternion viewRotate { get; set; }
    }
}
