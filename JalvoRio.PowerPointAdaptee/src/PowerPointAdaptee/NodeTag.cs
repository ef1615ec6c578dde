/*
 * Holds the data for one node of a tree of groups and polls, and orders and labels those nodes.
 * Service type strings are turned into enum values through a lookup, and the raw string is kept
 * alongside. The comparer sorts nodes by group, then by sequence, then by id. The extension
 * methods map a node type to an image key and decide whether it counts as a poll.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalvoRio.PowerPointAdaptee
{
    public class NodeTag
    {
        public enum Type
        {
            Group,
            FreeTextPoll,
            MultipleChoicePoll,
            Discourse,
            ClickableImage,
            SomeOtherPoll
        }

        public Type type;

        /// <summary>
        /// Only four strings have entries here, and Group and SomeOtherPoll have none. Indexing
        /// with any other string throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<string, Type> typeLookup = new Dictionary<string, Type> {
            {"free_text_poll",Type.FreeTextPoll},
            {"multiple_choice_poll",Type.MultipleChoicePoll},
            {"discourse",Type.Discourse},
            {"clickable_image",Type.ClickableImage}
        };

        // because we can't compare enums from services in .net 2.0, we'll also store raw string type
        public string typeString;

        public int id;
        public int groupId;
        public string url;
        public bool loaded = false;
        public int pollCount;
        public float sequence;
        public string description = "";
        public object json;
    }

    public class ByGroupAndSequence : IComparer<NodeTag>
    {
        /// <summary>
        /// Ids break ties, so the order is fixed. For example, group 1, sequence 2.0, id 9 sorts
        /// before group 1, sequence 2.5, id 3.
        /// </summary>
        public int Compare(NodeTag nt1, NodeTag nt2)
        {
            int i = nt1.groupId.CompareTo(nt2.groupId);
            if (i != 0) return i;
            int j = nt1.sequence.CompareTo(nt2.sequence);
            if (j != 0) return j;
            return nt1.id.CompareTo(nt2.id);
        }
    }

    static class TypeExtensions
    {
        /// <summary>
        /// SomeOtherPoll has no key of its own, so it falls through to "transparent".
        /// </summary>
        public static string ImageKey(this NodeTag.Type type)
        {
            if (type == NodeTag.Type.Group)
                return "folder";
            else if (type == NodeTag.Type.FreeTextPoll)                
                return "ftp";
             else if (type == NodeTag.Type.MultipleChoicePoll)                
                return "mcp";
             else if (type == NodeTag.Type.Discourse)                
                return "discourse";
             else if (type == NodeTag.Type.ClickableImage)                
                return "clickable_image";
             else 
                return "transparent";
        }


        /// <summary>
        /// Group and ClickableImage return false. SomeOtherPoll counts as a poll even though it has
        /// no image key of its own.
        /// </summary>
        public static bool IsPoll(this NodeTag.Type type)
        {
            return type == NodeTag.Type.FreeTextPoll
                || type == NodeTag.Type.MultipleChoicePoll
                || type == NodeTag.Type.Discourse
                || type == NodeTag.Type.SomeOtherPoll;
        }

        
    }
}
