/*
 * Holds one automatic process-priority rule: a match type, a value to match, a
 * ProcessPriorityClass and a numeric ID. A rule can be built from enum values, from display titles
 * parsed by the static title helpers, or from a YaClientData record whose sCustomName, iFetchCount
 * and iResult carry the value, type and priority. ConvertToCD writes the same three fields back,
 * so the two forms round-trip. GetCFGLine turns a rule into a configuration line, and TypeList and
 * PriorityList supply the titles that the string constructors and setters parse back.
 */
using System.Diagnostics;

namespace FBScannerPublic
{
		public class AutoPriorityItem
		{
				private long m_iID;
				/// <summary>
				/// These defaults never survive construction, because every constructor assigns all
				/// four fields, either directly or through the properties.
				/// </summary>
				private AutoPriorityType m_eType = AutoPriorityType.ClientIP;
				private string m_sValue = "127.0.0.1";
				private ProcessPriorityClass m_ePriority = ProcessPriorityClass.Normal;

				/// <summary>
				/// COUNT is not a rule type. It bounds the loops in GetType_OnTitle and TypeList,
				/// so it must stay last and equal to the number of real types.
				/// </summary>
				public enum AutoPriorityType : int
				{
						DataBase = 0,
						DataBaseCaseSensitive = 1,
						DataBaseUser = 2,
						ClientName = 3,
						ClientIP = 4,
						COUNT = 5
				}

				public AutoPriorityItem(long i_ID, AutoPriorityType e_Type,
				string s_Value, ProcessPriorityClass e_Priority)
				{
						m_iID = i_ID;
						m_eType = e_Type;
						m_sValue = s_Value;
						m_ePriority = e_Priority;
				}

				/// <summary>
				/// Without an explicit ID, the ID comes from FBScannerLogServer.GEN_ID__Mem().
				/// </summary>
				public AutoPriorityItem(AutoPriorityType e_Type,
				string s_Value, ProcessPriorityClass e_Priority)
				{
						m_iID = FBScannerLogServer.GEN_ID__Mem();
						m_eType = e_Type;
						m_sValue = s_Value;
						m_ePriority = e_Priority;
				}

				/// <summary>
				/// Titles are parsed leniently: an unknown type title becomes DataBase and an
				/// unknown priority title becomes Normal, so bad text never throws here.
				/// </summary>
				public AutoPriorityItem(long i_ID, string s_Type,
				string s_Value, string s_Priority)
				{
						m_iID = i_ID;
						m_eType = GetType_OnTitle(s_Type);
						m_sValue = s_Value;
						m_ePriority = GetPriority_OnTitle(s_Priority);
				}

				public AutoPriorityItem(string s_Type, string s_Value, string s_Priority)
				{
						m_iID = FBScannerLogServer.GEN_ID__Mem();
						m_eType = GetType_OnTitle(s_Type);
						m_sValue = s_Value;
						m_ePriority = GetPriority_OnTitle(s_Priority);
				}

				/// <summary>
				/// This mapping is shared with ConvertToCD: sCustomName is the value, iFetchCount
				/// is the type number and iResult is the priority number.
				/// </summary>
				public AutoPriorityItem(YaClientData o_CD)
				{
						m_iID = o_CD.iID;
						sValue = o_CD.sCustomName;
						iType = o_CD.iFetchCount;
						iPriority = o_CD.iResult;
				}

				public long iID
				{
						get
						{
								return m_iID;
						}
				}

				/// <summary>
				/// Builds a prefix from the type and a suffix from the priority. For example,
				/// ClientIP with High gives PRIORITY_ON_CLIENTIP_HIGH, which goes through
				/// MyHelper.SaveCFG_ParamName_Grow before the value is appended.
				/// </summary>
				public string GetCFGLine()
				{
						string s_Type = "";
						switch (m_eType)
						{
								case AutoPriorityType.DataBase:
								{
										s_Type = "PRIORITY_ON_DBNAME_";
								} break;
								case AutoPriorityType.DataBaseCaseSensitive:
								{
										s_Type = "PRIORITY_CASE_SENSITIVE_ON_DBNAME_";
								} break;
								case AutoPriorityType.DataBaseUser:
								{
										s_Type = "PRIORITY_ON_DBUSER_";
								} break;
								case AutoPriorityType.ClientIP:
								{
										s_Type = "PRIORITY_ON_CLIENTIP_";
								} break;
								case AutoPriorityType.ClientName:
								{
										s_Type = "PRIORITY_ON_CLIENTNAME_";
								} break;
						}
						// A type with no prefix, such as COUNT or an out-of-range number set
						// through iType, yields an empty line that carries no value.
						if (s_Type.Length == 0)
								return s_Type;

						// Idle is written as LOW. A priority outside these five cases, such as
						// RealTime, adds no suffix, so the name ends in the underscore.
						switch (m_ePriority)
						{
								case ProcessPriorityClass.Idle:
								{
										s_Type += "LOW";
								} break;
								case ProcessPriorityClass.BelowNormal:
								{
										s_Type += "BELOWNORMAL";
								} break;
								case ProcessPriorityClass.Normal:
								{
										s_Type += "NORMAL";
								} break;
								case ProcessPriorityClass.AboveNormal:
								{
										s_Type += "ABOVENORMAL";
								} break;
								case ProcessPriorityClass.High:
								{
										s_Type += "HIGH";
								} break;
						}
						return MyHelper.SaveCFG_ParamName_Grow(s_Type) + m_sValue;
				}

				public string sPriority
				{
						get
						{
								return YaClientData_Con.GetPriority(YaClientData_Con.GetPriority(ePriority));
						}
						set
						{
								// The title is parsed by GetPriority_OnTitle, so an unrecognised
								// title sets Normal.
								m_ePriority = GetPriority_OnTitle(value);
						}
				}

				public string sValue
				{
						get
						{
								return m_sValue;
						}
						set
						{
								m_sValue = value;
						}
				}

				public AutoPriorityType eType
				{
						get
						{
								return m_eType;
						}
						set
						{
								m_eType = value;
						}
				}

				public int iType
				{
						get
						{
								return ((int)m_eType);
						}
						// The cast does not validate, so any int is stored; GetCFGLine and
						// Type_ToString then treat an unknown number as having no title.
						set
						{
								m_eType = ((AutoPriorityType)value);
						}
				}

				public ProcessPriorityClass ePriority
				{
						get
						{
								return m_ePriority;
						}
						set
						{
								m_ePriority = value;
						}
				}

				public int iPriority
				{
						get
						{
								return ((int)m_ePriority);
						}
						// This cast is not validated either: a number that is no
						// ProcessPriorityClass member is kept and gets no suffix in GetCFGLine.
						set
						{
								m_ePriority = ((ProcessPriorityClass)value);
						}
				}

				public string sType
				{
						get
						{
								return Type_ToString(m_eType);
						}
						set
						{
								m_eType = GetType_OnTitle(value);
						}
				}

				/// <summary>
				/// Returns an empty string for numbers that have no case, including COUNT.
				/// </summary>
				public static string Type_ToString(int i_Type)
				{
						return Type_ToString((AutoPriorityType)i_Type);
				}

				public static string Type_ToString(AutoPriorityType e_Type)
				{
						switch (e_Type)
						{
								case AutoPriorityType.DataBase: return "DataBase";
								case AutoPriorityType.DataBaseCaseSensitive: return "DataBase case sensitive";
								case AutoPriorityType.DataBaseUser: return "DataBase User";
								case AutoPriorityType.ClientIP: return "Client IP";
								case AutoPriorityType.ClientName: return "Client Name";
						}
						return "";
				}

				/// <summary>
				/// Indexes 0 to 4 map as listed; any other index falls back to DataBase.
				/// </summary>
				public static AutoPriorityType TypeAt(int i_)
				{
						switch (i_)
						{
								case 0: return AutoPriorityType.DataBase;
								case 1: return AutoPriorityType.DataBaseCaseSensitive;
								case 2: return AutoPriorityType.DataBaseUser;
								case 3: return AutoPriorityType.ClientIP;
								case 4: return AutoPriorityType.ClientName;
						}
						return AutoPriorityType.DataBase;
				}

				/// <summary>
				/// Searches the type titles in order; for example, "Client IP" matches at i = 4 and
				/// returns ClientIP. The comparison is exact and case-sensitive, and null or
				/// unknown input returns DataBase.
				/// </summary>
				public static AutoPriorityType GetType_OnTitle(string s_)
				{
						for (int i = 0; i < (int)AutoPriorityType.COUNT; i++)
						{
								if (s_ == Type_ToString(i))
								{
										return (AutoPriorityType)i;
								}
						}
						return AutoPriorityType.DataBase;
				}

				/// <summary>
				/// Inverse of Priority_TitleAt, where "Low" stands for Idle; null or any other text
				/// returns Normal.
				/// </summary>
				public static ProcessPriorityClass GetPriority_OnTitle(string s_)
				{
						switch (s_)
						{
								case "Low":
										return ProcessPriorityClass.Idle;
								case "Below Normal":
										return ProcessPriorityClass.BelowNormal;
								case "Normal":
										return ProcessPriorityClass.Normal;
								case "Above Normal":
										return ProcessPriorityClass.AboveNormal;
								case "High":
										return ProcessPriorityClass.High;
						}
						return ProcessPriorityClass.Normal;
				}

				/// <summary>
				/// Element i is the title of enum value i, so each entry parses back to its own
				/// type through GetType_OnTitle.
				/// </summary>
				public static string[] TypeList()
				{
						string[] sa_Ret = new string[(int)AutoPriorityType.COUNT];
						for (int i = 0; i < (int)AutoPriorityType.COUNT; i++)
						{
								sa_Ret[i] = Type_ToString(i);
						}
						return sa_Ret;
				}

				/// <summary>
				/// Ordered from highest to lowest: index 0 is "High" and index 4 is "Low"; any
				/// other index gives an empty string.
				/// </summary>
				public static string Priority_TitleAt(int i_)
				{
						switch (i_)
						{
								case 0:
										return "High";
								case 1:
										return "Above Normal";
								case 2:
										return "Normal";
								case 3:
										return "Below Normal";
								case 4:
										return "Low";
						}
						return "";
				}

				/// <summary>
				/// The length 5 matches the number of cases in Priority_TitleAt.
				/// </summary>
				public static string[] PriorityList()
				{
						string[] sa = new string[5];
						for (int i = 0; i < sa.Length; i++)
						{
								sa[i] = Priority_TitleAt(i);
						}
						return sa;
				}

				public YaClientData ConvertToCD
				{
						get
						{
								// Each read of this getter builds a new record under this rule's
								// ID, using the same field mapping as the YaClientData constructor
								// above.
								YaClientData o_CD = new YaClientData(m_iID, 11);
								o_CD.sCustomName = sValue;
								o_CD.iFetchCount = iType;
								o_CD.iResult = iPriority;
								return o_CD;
						}
						set
						{
								m_iID = value.iID;
								sValue = value.sCustomName;
								iType = value.iFetchCount;
								iPriority = value.iResult;
						}
				}
		}
}
