/*
 * A list of field descriptors for one message, plus a flag telling whether any field is varying;
 * the flag stays NOT_SET until the message is parsed.
 */
using System.Collections.Generic;

namespace FBScannerPublic
{
    public partial class YaClientRequest
    {
        public class ItemList : List<YaClientRequest.Item>
        {
            public enum SUB_TYPE {
                VARCHAR_EXISTS,
                VARCHAR_NOT_EXISTS,
                NOT_SET
            };
            public SUB_TYPE eSubType {
                get { return m_eSubType; }
                set { m_eSubType = value;  }
            }
            private SUB_TYPE m_eSubType = SUB_TYPE.NOT_SET;
        }
    }
}
