/*
 * Serialisable list of query replacements whose CopyFrom replaces the contents with new items
 * built by the item's copy constructor.
 */
using System.ComponentModel;
using System.Xml.Serialization;
namespace FBScannerPublic
{
	[XmlRoot("QueryReplacements")]
	public class YaClientData_QueryReplacementList : BindingList<YaClientData_QueryReplacement>
	{
		public void CopyFrom(YaClientData_QueryReplacementList lo_)
		{
			this.Clear();
			foreach (YaClientData_QueryReplacement o_ in lo_)
			{
				this.Add(new YaClientData_QueryReplacement(o_));
			}
		}
	}
}
