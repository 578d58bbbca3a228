/*
 * Holds a member filter as a raw type tag string plus a member name, converts between those tags
 * and the Type enum, and renders the filter in three text forms. GetType parses the stored tag on
 * every call and SetType writes it. The text forms all branch on the parsed result, so an
 * unrecognised or null tag behaves as Invalid.
 */
namespace ZenroRa.UiApi
{
	public class MemberFilter
	{
		public enum MemberDisplayOptions { MemberOnly, AsString, AsString4Display }

		public enum Type { Invalid, Member, Children, IChildren, Descendents, IDescendents }

		/// <summary>
		/// GetType matches these tags exactly and case-sensitively, so any other spelling parses as
		/// Invalid.
		/// </summary>
		private const string m_sTypeMember = "@Member";
		private const string m_sTypeChildren = "@Children";
		private const string m_sTypeIChildren = "@IChildren";
		private const string m_sTypeDescendents = "@Descendents";
		private const string m_sTypeIDescendents = "@IDescendents";

		public string type { get; set; }
		public string member { get; set; }

		/// <summary>
		/// Compares the raw tag strings rather than the parsed types, so both the tag and the
		/// member must match exactly.
		/// </summary>
		public bool IsEqual(MemberFilter oMemberFilter)
		{
			if (oMemberFilter == null) return false;
			return type == oMemberFilter.type && member == oMemberFilter.member;
		}

		public string GetValue(MemberDisplayOptions eDisplayOption)
		{
			switch (eDisplayOption)
			{
				case MemberDisplayOptions.MemberOnly:
					return member;
				case MemberDisplayOptions.AsString:
					return ToString();
				case MemberDisplayOptions.AsString4Display:
					return ToDisplayString();
				// Enum values outside the three options fall back to the bare member.
				default:
					return member;
			}
		}

		private string ToString()
		{
			if(GetType() == Type.Member)
				return member;
			return string.Format("{0}.{1}", member, type);
		}

		/// <summary>
		/// Only Children and IChildren are wrapped in resource format strings; Descendents,
		/// IDescendents and Invalid return the member unchanged.
		/// </summary>
		public static string ToDisplayString(string sMember, MemberFilter.Type eType)
		{
			var sValue = sMember;
			switch (eType)
			{
				case MemberFilter.Type.Member:
					sValue = sMember;
					break;
				case MemberFilter.Type.Children:
					sValue = string.Format(ZenroRa.Properties.Resources.NeonFormulaManager_MemberFilter_CHILDREN_Format, sMember);
					break;
				case MemberFilter.Type.IChildren:
					sValue = string.Format(ZenroRa.Properties.Resources.NeonFormulaManager_MemberFilter_ICHILDREN_Format, sMember);
					break;
				case MemberFilter.Type.Descendents:
				case MemberFilter.Type.IDescendents:
				case MemberFilter.Type.Invalid:
				default:
					break;
			}
			return sValue;
		}

		private string ToDisplayString()
		{
			string sValue = ToDisplayString(member, GetType());
			// A null or blank result, such as from a blank member with no format applied, falls
			// back to the dotted form.
			if (string.IsNullOrWhiteSpace(sValue))
				sValue = ToString();
			return sValue;
		}

		public MemberFilter.Type GetType()
		{
			// A null tag matches no case and returns Invalid.
			switch (type)
			{
				case m_sTypeMember:
					return MemberFilter.Type.Member;

				case m_sTypeChildren:
					return MemberFilter.Type.Children;

				case m_sTypeIChildren:
					return MemberFilter.Type.IChildren;

				case m_sTypeDescendents:
					return MemberFilter.Type.Descendents;

				case m_sTypeIDescendents:
					return MemberFilter.Type.IDescendents;

				default:
					return MemberFilter.Type.Invalid;
			}
		}

		public void SetType(MemberFilter.Type eType)
		{
			switch (eType)
			{
				case MemberFilter.Type.Member:
					type = m_sTypeMember;
					break;
				case MemberFilter.Type.Children:
					type = m_sTypeChildren;
					break;
				case MemberFilter.Type.IChildren:
					type = m_sTypeIChildren;
					break;
				case MemberFilter.Type.Descendents:
					type = m_sTypeDescendents;
					break;
				case MemberFilter.Type.IDescendents:
					type = m_sTypeIDescendents;
					break;
				default:
					// Invalid has no tag, so passing it throws and leaves the stored tag
					// unchanged.
					throw new System.Exception("MemberFilter.SetType() - unknown type");
			}
		}
	}
}
