/*
 * Holds a client's protocol version and two flags, and sorts the version into protocol families.
 */
namespace FBScannerPublic
{
    public class YaClientProtocol
    {
        public YaClientProtocol()
        {
        }

        /// <summary>
        /// Copies all three fields from o_.
        /// </summary>
        public YaClientProtocol(YaClientProtocol o_)
        {
            m_bSymmetricProtocol = o_.m_bSymmetricProtocol;
            m_uiProtocolVersion = o_.m_uiProtocolVersion;
            m_bServerIB = o_.m_bServerIB;
        }

        /// <summary>
        /// Changes only the version; both flags keep their values.
        /// </summary>
        public void Set(uint ui_ProtocolVersion)
        {
            m_uiProtocolVersion = ui_ProtocolVersion;
        }

        public bool bIsYaffilProtocol
        {
            get
            {
                // True only for this one exact version value.
                if (m_uiProtocolVersion == 65546)
                {
                    return true;
                }
                return false;
            }
        }

        public bool bIsIBProtocol
        {
            get
            {
                // Inclusive range: 11 and 32767 match, while 10 and 32768 do not. 65546 lies
                // outside the range, so no version matches both checks.
                if (m_uiProtocolVersion >= 11 && m_uiProtocolVersion <= 32767)
                {
                    return true;
                }
                return false;
            }
        }

        public bool bIsSymmetricProtocol
        {
            get
            {
                return m_bSymmetricProtocol;
            }
            set
            {
                m_bSymmetricProtocol = value;
            }
        }

        public bool bIsIBServer
        {
            get
            {
                return m_bServerIB;
            }
            set
            {
                m_bServerIB = value;
            }
        }

        uint m_uiProtocolVersion;
        bool m_bSymmetricProtocol;
        bool m_bServerIB = false;
    }
}
