/*
 * Holds one member filter as two strings: a member name and a type tag such as "@Children". It
 * converts between that tag and the Type enum and renders the pair as raw member text, as
 * "member.type" text, or as localized display text. GetType maps the stored tag to the enum, and
 * the rendering methods branch on that result. SetType writes the tag back, so the enum and the
 * constant tags must stay in step. Tags are matched exactly, and anything unknown is treated as
 * Invalid.
 */
using System;

using System.Windows.Forms;

using System.Reflection;


namespace NorvoNor.UiApi
{
    public class MemberFilter
    {
        /// <summary>
        /// These are the exact tag strings kept in type. GetType and SetType both switch over them,
        /// so a new filter kind needs a constant here, an enum value, and a case in both switches.
        /// </summary>
        const string m_sTypeMember = "@Member";
        const string m_sTypeChildren = "@Children";
        const string m_sTypeIChildren = "@IChildren";

        const string m_sTypeDescendents = "@Descendents";
        const string m_sTypeIDescendents = "@IDescendents";

        const string m_sTypeLeafs = "@Leafs";
        const string m_sTypeILeafs = "@ILeafs";

        const string m_sTypeUnion = "@Union";

        /// <summary>
        /// Holds the raw tag string rather than the enum, so a value read from outside can be any
        /// string; GetType maps any unrecognized value to Type.Invalid.
        /// </summary>
        public System.String type
        {
            get;
            set;
        }

        public System.String member
        {
            get;
            set;
        }

        public enum MemberDisplayOptions
        {
            MemberOnly,
            AsString,
            AsString4Display
        }

        /// <summary>
        /// Returns false when NeonExtensions.IsNull reports the argument as null; otherwise
        /// compares both strings exactly and case-sensitively.
        /// </summary>
        public bool IsEqual(MemberFilter oMemberFilter)
        {
            return
                NeonExtensions.IsNull(oMemberFilter) ? false :
                type == oMemberFilter.type && member == oMemberFilter.member;
        }

        /// <summary>
        /// Any enum value not listed falls back to the bare member name, the same as MemberOnly.
        /// </summary>
        public String GetValue(MemberDisplayOptions eDisplayOption)
        {
            switch (eDisplayOption)
            {
                case MemberDisplayOptions.MemberOnly:
                    return this.member;

                case MemberDisplayOptions.AsString:
                    return this.ToString();

                case MemberDisplayOptions.AsString4Display:
                    return ToDisplayString();

                default:
                    return this.member;
            }
        }

        /// <summary>
        /// Private, and it hides object.ToString, so code outside this class that calls ToString
        /// does not reach it. A plain member gives just the name; other types give member and tag
        /// joined by a dot, for example "Sales.@Children".
        /// </summary>
        private String ToString()
        {
            return
                GetType() == Type.Member ? member :
                String.Format("{0}.{1}", member, type);
        }

        public enum Type
        {
            Invalid = 0,
            Member,
            Children,
            IChildren,
            Descendents,
            IDescendents,
            Leafs,
            ILeafs,
            Union
        }

        /// <summary>
        /// Fills a localized resource format with the member name for each hierarchical type.
        /// Member, Union, Invalid and any other value keep sMember unchanged because sValue starts
        /// as sMember.
        /// </summary>
        public static String ToDisplayString(String sMember, Type eType)
        {
            String sValue = sMember;
            switch (eType)
            {
                case Type.Member:
                    sValue = sMember;
                    break;

                case Type.Children:
                    sValue = String.Format(NorvoNor.Properties.Resources.NeonFormulaManager_MemberFilter_CHILDREN_Format, sMember);
                    break;

                case Type.IChildren:
                    sValue = String.Format(NorvoNor.Properties.Resources.NeonFormulaManager_MemberFilter_ICHILDREN_Format, sMember);
                    break;

                case Type.Descendents:
                    sValue = String.Format(NorvoNor.Properties.Resources.NeonFormulaManager_MemberFilter_DESCENDENTS_Format, sMember);
                    break;

                case Type.IDescendents:
                    sValue = String.Format(NorvoNor.Properties.Resources.NeonFormulaManager_MemberFilter_IDESCENDENTS_Format, sMember);
                    break;

                case Type.Leafs:
                    sValue = String.Format(NorvoNor.Properties.Resources.NeonFormulaManager_MemberFilter_LEAFS_Format, sMember);
                    break;

                case Type.ILeafs:
                    sValue = String.Format(NorvoNor.Properties.Resources.NeonFormulaManager_MemberFilter_ILEAFS_Format, sMember);
                    break;
            }
            return sValue;
        }

        /// <summary>
        /// If the display form is blank, for instance when the member is blank, it falls back to
        /// the dot form from ToString.
        /// </summary>
        private String ToDisplayString()
        {
            String sDisplayValue = ToDisplayString(member, GetType());

            if (String.IsNullOrWhiteSpace(sDisplayValue))
            {
                sDisplayValue = ToString();
            }

            return sDisplayValue;
        }

        public Type GetType()
        {
            switch (type)
            {
                case m_sTypeMember:
                    return Type.Member;

                case m_sTypeChildren:
                    return Type.Children;

                case m_sTypeIChildren:
                    return Type.IChildren;

                case m_sTypeDescendents:
                    return Type.Descendents;

                case m_sTypeIDescendents:
                    return Type.IDescendents;

                case m_sTypeLeafs:
                    return Type.Leafs;

                case m_sTypeILeafs:
                    return Type.ILeafs;

                case m_sTypeUnion:
                    return Type.Union;
            }

            return Type.Invalid;
        }

        /// <summary>
        /// The reverse of GetType for every named value; Invalid, or any undefined enum value,
        /// throws instead of storing a tag.
        /// </summary>
        public void SetType(Type eType)
        {
            switch (eType)
            {
                case Type.Member:
                    type = m_sTypeMember;
                    break;

                case Type.Children:
                    type = m_sTypeChildren;
                    break;

                case Type.IChildren:
                    type = m_sTypeIChildren;
                    break;

                case Type.Descendents:
                    type = m_sTypeDescendents;
                    break;

                case Type.IDescendents:
                    type = m_sTypeIDescendents;
                    break;

                case Type.Leafs:
                    type = m_sTypeLeafs;
                    break;

                case Type.ILeafs:
                    type = m_sTypeILeafs;
                    break;

                case Type.Union:
                    type = m_sTypeUnion;
                    break;

                default:
                    throw new Exception("MemberFilter.SetType() - unknown type");
            }
        }
    }
}
