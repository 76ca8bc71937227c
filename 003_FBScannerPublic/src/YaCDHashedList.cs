/*
 * Extends the ID-indexed table with a List that keeps records in insertion order, so callers can
 * reach them by position and walk them in a stable order. Add, RemoveOnID, Clear and ForEach are
 * overridden to keep the list and the ID index in step under the same instance lock. An existing
 * ID is updated in place through CopyFrom rather than replaced, so both structures keep pointing
 * at one object. Removal by number is not supported.
 */
using System;
using System.Collections.Generic;

namespace FBScannerPublic
{
		// Hash based list
		public class YaCDHashedList : YaCDHashTable
		{
				/// <summary>
				/// Holds each record once and is meant to contain exactly the objects stored in
				/// m_htByID.
				/// </summary>
				List<YaClientData> m_lo = new List<YaClientData>();

				public YaCDHashedList()
						: base(ACCESS_BY_ID)
				{
				}

				/// <summary>
				/// Reads the list count without taking the lock.
				/// </summary>
				public override int Count
				{
						get
						{
								return m_lo.Count;
						}
				}

				/// <summary>
				/// Returns the live list, not a copy, so callers that walk or change it bypass both
				/// the lock and the ID index.
				/// </summary>
				public List<YaClientData> GetList()
				{
						return m_lo;
				}

				public override void Clear()
				{
						try
						{
								lock (this)
								{
										m_lo.Clear();

										if (m_htByID != null)
										{
												m_htByID.Clear();
										}
										if (m_htByNumber != null)
										{
												m_htByNumber.Clear();
										}
								}
						}
						catch (Exception e)
						{
								MyError.ErrorLog(@"Exception: " + e);
						}
				}

				/// <summary>
				/// Hides the base helper, which is private and does not update m_lo. A new ID is
				/// appended to the list; without d_, an existing record is updated through
				/// CopyFrom, so the object already in the list stays current. Only the ID index is
				/// touched, since the constructor never creates the number index.
				/// </summary>
				private void AddWOMutex(YaClientData o_CD, OnExistsItem d_)
				{
						try
						{
								if (m_htByID != null)
								{
										YaClientData o_Exists = (YaClientData)m_htByID[o_CD.iID];
										if (o_Exists == null)
										{
												m_lo.Add(o_CD);
										}

										if (d_ == null)
										{
												if (o_Exists == null)
														m_htByID[o_CD.iID] = o_CD;
												else
														o_Exists.CopyFrom(o_CD);
										}
										else
										{
												if (o_Exists != null)
														d_.Invoke(ref o_Exists, o_CD);
												else
														m_htByID[o_CD.iID] = o_CD;
										}
								}
						}
						catch (Exception e)
						{
								MyError.ErrorLog(@"Exception: " + e);
						}
				}

				/// <summary>
				/// Overriding this overload makes the inherited Add(o_CD), Add(o_CD, bool) and
				/// Add(o_CD, d_) reach this class's AddWOMutex.
				/// </summary>
				public override void Add(YaClientData o_CD, OnExistsItem d_, bool b_UseMutex)
				{
						if (b_UseMutex)
						{
								lock (this)
								{
										AddWOMutex(o_CD, d_);
								}
						}
						else
						{
								AddWOMutex(o_CD, d_);
						}
				}

				public override YaClientData RemoveOnID(long i_ID)
				{
						YaClientData o_CD = null;
						try
						{
								lock (this)
								{
										o_CD = AtOnID(i_ID);
										if (o_CD != null)
										{
												// List.Remove scans the list, so the cost of a
												// removal grows with the list's length.
												m_lo.Remove(o_CD);
												if (m_htByID != null)
														m_htByID.Remove(o_CD.iID);
												if (m_htByNumber != null)
														m_htByNumber.Remove(o_CD.iNumber);
										}
								}
						}
						catch (Exception e)
						{
								MyError.ErrorLog(@"Exception: " + e);
						}
						return o_CD;
				}

				public override YaClientData RemoveOnNumber(int i_Num)
				{
						// Throws directly, without the logging the other operations use.
						throw new Exception("YaCDHashedList.RemoveOnNumber not supported");
				}

				/// <summary>
				/// Walks m_lo in insertion order rather than Hashtable order, and the inherited
				/// two-argument ForEach also ends up here. A Native_Connect.DenyOfServiceException
				/// ends the walk silently, skipping pending deletions and logging.
				/// </summary>
				public override object ForEach(ForEachItem d_, ForEachItem_AfterDelete d_AfterDelete, object o_Param)
				{
						if (d_ == null) throw new ArgumentException();
						try
						{
								lock (this)
								{
										int i_Count = m_lo.Count;
										int i_Idx = 0;
										List<YaClientData> o_Del = new List<YaClientData>();
										foreach (YaClientData o_CD in m_lo)
										{
												if (d_.Invoke(o_CD, o_Param, i_Idx, i_Count))
														o_Del.Add(o_CD);
												i_Idx++;
										}
										foreach (YaClientData o_CD in o_Del)
										{
												m_lo.Remove(o_CD);
												if (m_htByID != null)
														m_htByID.Remove(o_CD.iID);
												if (m_htByNumber != null)
														m_htByNumber.Remove(o_CD.iNumber);
												if (d_AfterDelete != null)
														d_AfterDelete.Invoke(o_CD, o_Param);
										}
								}
						}
						catch (Native_Connect.DenyOfServiceException)
						{
						}
						catch (Exception e)
						{
								MyError.ErrorLog(@"Exception: " + e);
						}
						return o_Param;
				}

				public YaClientData this[int i_]
				{
						get { return m_lo[i_]; }
						// Setting a slot changes only the list: the ID index keeps the replaced
						// record and gains no entry for the new one.
						set { m_lo[i_] = value; }
				}

				/// <summary>
				/// Builds a count summary, then adds one tab-indented line per record from
				/// YaClientData.TraceInfo, all under the lock.
				/// </summary>
				public string TraceInfo()
				{
						string s_Ret = "";
						lock (this)
						{
								s_Ret += "m_lo = " + m_lo.Count;
								if (m_htByID != null)
								{
										s_Ret += "; m_htByID = " + m_htByID.Count;
								}
								if (m_htByNumber != null)
								{
										s_Ret += "; m_htByID = " + m_htByNumber.Count;
								}
								try
								{
										foreach (YaClientData o_CD in m_lo)
										{
												s_Ret += "\n\t" + o_CD.TraceInfo();
										}
								}
								catch (Exception e)
								{
										MyError.ErrorLog(@"Exception: " + e);
								}
						}
						return s_Ret;
				}
		}
}
