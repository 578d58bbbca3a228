/*
 * Models drop-down entries as a member string with a has-children flag, with static helpers that
 * turn a list of entries into a display string or a flat string list, compare two lists regardless
 * of order, and build a list from plain strings. The tree item type pairs one entry with a flag
 * for whether it was expanded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorvoNor;

namespace ZenroRa
{
    public class DropDownMemberTreeItemInfo
    {
        public bool WasExpanded { get; set; }
        public DropDownMemberInfo m_oMemberInfo;

        public DropDownMemberTreeItemInfo()
        {
            WasExpanded = false;
        }
    }

    public class DropDownMemberInfo
    {
        public string member { get; set; }
        public bool hasChildren { get; set; }

        public DropDownMemberInfo()
        {
            // Starts the member as an empty string rather than null, so the string helpers always
            // get text from a default entry.
            this.member = "";
        }

        public DropDownMemberInfo(string member, bool hasChildren = false)
        {
            this.member = member;
            this.hasChildren = hasChildren;
        }

        public static string ToString(List<DropDownMemberInfo> listMembers)
        {
            if (listMembers.IsNull())
            {
                return "";
            }
            // Only the first entry flagged with children is returned, on its own: [A, B(children)]
            // gives "B", [A, C] gives "A,C", and an empty list joins to "".
            var oitem = listMembers.Where(x => x.hasChildren).FirstOrDefault();
            if (oitem != null && oitem.hasChildren)
            {
                return oitem.member;
            }
            return string.Join(",", listMembers.Select(x => x.member));
        }

        public static List<string> ToFlatList(List<DropDownMemberInfo> listMembers)
        {
            var listFlat = new List<string>();

            if (listMembers.IsNull())
            {
                return listFlat;
            }
            listFlat = listMembers.Select(x => x.member).ToList();
            return listFlat;
        }

        public static bool Compare(List<DropDownMemberInfo> listMembers1, List<DropDownMemberInfo> listMembers2)
        {
            if (listMembers1.IsNull() && listMembers2.IsNull())
            {
                return true;
            }
            if ((listMembers1.IsNull() && listMembers2.NotNull()) || (listMembers1.NotNull() && listMembers2.IsNull()))
            {
                return false;
            }

            Comparison<DropDownMemberInfo> sortComparer = delegate (DropDownMemberInfo o1, DropDownMemberInfo o2)
            {
                return o1.member == o2.member ? 0 : o1.member.CompareTo(o2.member);
            };

            // Both lists are sorted by member before the comparison, so the same entries in a
            // different order count as equal.
            var newList = listMembers1.Clone();
            var oldList = listMembers2.Clone();
            newList.Sort(sortComparer);
            oldList.Sort(sortComparer);

            return (newList.CompareAsJSON<List<DropDownMemberInfo>>(oldList));
        }

        internal static List<DropDownMemberInfo> GetList(IEnumerable<string> listItems)
        {
            // Null input gives null here, whereas ToFlatList gives an empty list; every entry
            // built below keeps hasChildren false.
            if (listItems == null)
            {
                return null;
            }
            var listMembers = new List<DropDownMemberInfo>();

            foreach (var item in listItems)
            {
                listMembers.Add(new DropDownMemberInfo() { member = item });
            }
            return listMembers;
        }
    }

}
