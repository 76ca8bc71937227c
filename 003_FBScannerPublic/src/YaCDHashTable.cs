/*
 * Indexes YaClientData records in up to two Hashtables, one keyed by iID and one by iNumber,
 * chosen by bit flags at construction. Add, removal, ForEach and At keep both indexes in step
 * under a lock on the instance, and the Add overloads and RecreateID can skip that lock for
 * callers that already hold it. Most operations catch exceptions and write them to
 * MyError.ErrorLog instead of throwing, so a failure shows up as a null result or an unchanged
 * table. AtOnID and AtOnNumber, by contrast, throw when their index was not enabled, and null
 * delegates are rejected with ArgumentException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace FBScannerPublic
{
		public class YaCDHashTable
		{
				/// <summary>
				/// The flags combine: ACCESS_BY_ID | ACCESS_BY_NUMBER, which is 3, builds both
				/// indexes.
				/// </summary>
				public const int ACCESS_BY_ID = 1;
				public const int ACCESS_BY_NUMBER = 2;

				/// <summary>
				/// When both tables exist, each record is expected in both, under its own iNumber
				/// and its own iID.
				/// </summary>
				protected Hashtable m_htByNumber;
				protected Hashtable m_htByID;

				public YaCDHashTable(int i_AccessType)
				{
						if ((i_AccessType & ACCESS_BY_ID) != 0)
						{
								m_htByID = new Hashtable();
						}
						if ((i_AccessType & ACCESS_BY_NUMBER) != 0)
						{
								m_htByNumber = new Hashtable();
						}
						// A value with neither bit set, such as 0, would leave no index, so it is
						// rejected.
						if (m_htByID == null && m_htByNumber == null)
								throw new ArgumentException("YaCDHashTable::YaCDHashTable\ni_AccessType not set");
				}

				/// <summary>
				/// Counts the ID index when present, otherwise the number index; when both exist
				/// they are expected to hold the same records.
				/// </summary>
				public virtual int Count
				{
						get
						{
								int i_Count = 0;
								lock (this)
								{
										if (m_htByID != null)
										{
												i_Count = m_htByID.Count;
										}
										else if (m_htByNumber != null)
										{
												i_Count = m_htByNumber.Count;
										}
								}
								return i_Count;
						}
				}

				public virtual void Clear()
				{
						try
						{
								lock (this)
								{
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

				public YaClientData AtOnID(long i_ID)
				{
						// A Hashtable indexer returns null for a missing key, so null means there
						// is no record with that ID.
						if (m_htByID == null) throw new Exception("ACCESS_BY_ID not set");
						return (YaClientData)m_htByID[i_ID];
				}

				public YaClientData AtOnNumber(int i_Num)
				{
						if (m_htByNumber == null) throw new Exception("ACCESS_BY_NUMBER not set");
						return (YaClientData)m_htByNumber[i_Num];
				}

				/// <summary>
				/// Returns the record for i_Number, creating it through d_ when it is missing. The
				/// existence check and the factory call run under the lock, so only one caller
				/// creates a missing record.
				/// </summary>
				public YaClientData AtOnNumber(int i_Number, OnNotExistsItem_BeforeInsert d_)
				{
						if (m_htByNumber == null) throw new Exception("ACCESS_BY_NUMBER not set");
						if (d_ == null) throw new ArgumentException();

						// The lock statement covers the whole if block. The inner lock on the same
						// object is re-entrant, and the final read happens after the lock is
						// released. An exception thrown by d_ is not caught and reaches the
						// caller.
						lock (this)
						if (!m_htByNumber.ContainsKey(i_Number))
						{
								YaClientData o_NewValue = d_.Invoke(i_Number);
								try
								{
										lock (this)
										{
												m_htByNumber[i_Number] = o_NewValue;
												if (m_htByID != null)
														m_htByID[o_NewValue.iID] = o_NewValue;
										}
								}
								catch (Exception e)
								{
										MyError.ErrorLog(@"Exception: " + e);
								}
						}
						return (YaClientData)m_htByNumber[i_Number];
				}

				/// <summary>
				/// These overloads lock by default and pass no merge delegate, so an existing
				/// record with the same key is replaced. They all route through the virtual
				/// three-argument Add, so a subclass override handles them.
				/// </summary>
				public virtual void Add(YaClientData o_CD)
				{
						Add(o_CD, null, true);
				}

				public virtual void Add(YaClientData o_CD, bool b_UseMutex)
				{
						Add(o_CD, null, b_UseMutex);
				}

				public virtual void Add(YaClientData o_CD, OnExistsItem d_)
				{
						Add(o_CD, d_, true);
				}

				/// <summary>
				/// The caller must already hold the lock. Each index is checked on its own, so with
				/// both indexes enabled d_ can run twice for one Add, once for each index that
				/// already has the key. Assigning to the ref parameter inside d_ changes only the
				/// local variable, not the table entry, so d_ has to change the existing record in
				/// place.
				/// </summary>
				private void AddWOMutex(YaClientData o_CD, OnExistsItem d_)
				{
						try
						{
								if (m_htByID != null)
								{
										if (d_ == null)
										{
												m_htByID[o_CD.iID] = o_CD;
										}
										else
										{
												YaClientData o_Exists = (YaClientData)m_htByID[o_CD.iID];
												if (o_Exists != null)
														d_.Invoke(ref o_Exists, o_CD);
												else
														m_htByID[o_CD.iID] = o_CD;
										}
								}
								if (m_htByNumber != null)
								{
										if (d_ == null)
										{
												m_htByNumber[o_CD.iNumber] = o_CD;
										}
										else
										{
												YaClientData o_Exists = (YaClientData)m_htByNumber[o_CD.iNumber];
												if (o_Exists != null)
														d_.Invoke(ref o_Exists, o_CD);
												else
														m_htByNumber[o_CD.iNumber] = o_CD;
										}
								}
						}
						catch (Exception e)
						{
								MyError.ErrorLog(@"Exception: " + e);
						}
				}

				public virtual void Add(YaClientData o_CD, OnExistsItem d_, bool b_UseMutex)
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

				public virtual YaClientData RemoveOnNumber(int i_Num)
				{
						YaClientData o_CD = null;
						try
						{
								lock (this)
								{
										// This throws when the number index is off; the catch logs
										// it and null is returned.
										o_CD = AtOnNumber(i_Num);
										if (o_CD != null)
										{
												// Removal uses the record's own iID and iNumber, so
												// both indexes drop it even though only one was
												// searched.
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

				public virtual YaClientData RemoveOnID(long i_ID)
				{
						YaClientData o_CD = null;
						try
						{
								lock (this)
								{
										o_CD = AtOnID(i_ID);
										if (o_CD != null)
										{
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

				public delegate bool ForEachItem(YaClientData o_CD, object o_Param, int i_Idx, int i_Cnt);
				public delegate void ForEachItem_AfterDelete(YaClientData o_CD, object o_Param);

				public virtual object ForEach(ForEachItem d_, object o_Param)
				{
						return ForEach(d_, null, o_Param);
				}

				/// <summary>
				/// The callback returns true to mark a record for deletion. Deletions wait until
				/// after the walk, because a Hashtable cannot change while its Values are
				/// enumerated. i_Idx counts from 0, i_Cnt is the count at the start, and the visit
				/// order follows the Hashtable rather than insertion order. o_Param is returned so
				/// callbacks can gather results in it. An exception from any callback is logged and
				/// leaves the remaining deletions undone.
				/// </summary>
				public virtual object ForEach(ForEachItem d_, ForEachItem_AfterDelete d_AfterDelete, object o_Param)
				{
						if (d_ == null) throw new ArgumentException();
						// The ID index is preferred when both exist; the constructor guarantees
						// that at least one table is set.
						Hashtable o_ht = m_htByID;
						if (o_ht == null) o_ht = m_htByNumber;
						if (o_ht == null) throw new Exception("ForEach_Locked - no Hashtable");
						try
						{
								lock (this)
								{
										ICollection o_Values = o_ht.Values;
										int i_Count = o_Values.Count;
										int i_Idx = 0;
										List<YaClientData> o_Del = new List<YaClientData>();
										foreach (YaClientData o_CD in o_Values)
										{
												if (d_.Invoke(o_CD, o_Param, i_Idx, i_Count))
														o_Del.Add(o_CD);
												i_Idx++;
										}
										foreach (YaClientData o_CD in o_Del)
										{
												if (m_htByID != null)
														m_htByID.Remove(o_CD.iID);
												if (m_htByNumber != null)
														m_htByNumber.Remove(o_CD.iNumber);
												if (d_AfterDelete != null)
														d_AfterDelete.Invoke(o_CD, o_Param);
										}
								}
						}
						catch (Exception e)
						{
								MyError.ErrorLog(@"Exception: " + e);
						}
						return o_Param;
				}

				public delegate bool AtItem(YaClientData o_CD, object o_Param, int i_Idx, int i_Cnt);

				/// <summary>
				/// Returns the first record for which d_ returns true, in Hashtable order, so with
				/// several matches the winner is not defined. Returns null when nothing matches or
				/// a callback throws.
				/// </summary>
				public YaClientData At(AtItem d_, object o_Param)
				{
						if (d_ == null) throw new ArgumentException();
						Hashtable o_ht = m_htByID;
						if (o_ht == null) o_ht = m_htByNumber;
						if (o_ht == null) throw new Exception("At - no Hashtable");
						YaClientData o_CD_Ret = null;
						try
						{
								lock (this)
								{
										ICollection o_Values = o_ht.Values;
										int i_Count = o_Values.Count;
										int i_Idx = 0;
										foreach (YaClientData o_CD in o_Values)
										{
												if (d_.Invoke(o_CD, o_Param, i_Idx, i_Count))
												{
														o_CD_Ret = o_CD;
														break;
												}
												i_Idx++;
										}
								}
						}
						catch (Exception e)
						{
								MyError.ErrorLog(@"Exception: " + e);
						}
						return o_CD_Ret;
				}

				/// <summary>
				/// o_Param is unboxed as long, so it must be a boxed long. An int would raise
				/// InvalidCastException, which At logs before returning null.
				/// </summary>
				public static bool AtItem_FirstOn_TransactionID(YaClientData o_CD, object o_Param, int i_Idx, int i_Cnt)
				{
						return o_CD.iTransactionID == (long)o_Param;
				}

				public static bool AtItem_FirstOn_AttachmentID(YaClientData o_CD, object o_Param,
				int i_Idx, int i_Cnt)
				{
						return o_CD.iAttachmentID == (long)o_Param;
				}

				public YaClientData At_FirstOn_TransactionID(long i_TransactionID)
				{
						return At(new AtItem(AtItem_FirstOn_TransactionID), i_TransactionID);
				}

				public YaClientData At_FirstOn_AttachmentID(long i_AttachmentID)
				{
						return At(new AtItem(AtItem_FirstOn_AttachmentID), i_AttachmentID);
				}

				/// <summary>
				/// Gives the record a new ID. If anything is stored under the old iID, that entry
				/// is removed and o_CD is stored under the new key. Without the ID index nothing
				/// happens, not even the ID change. The number index is never touched.
				/// </summary>
				private void RecreateIDWOMutex(YaClientData o_CD, FBScannerLogServer o_Log)
				{
						if (m_htByID != null)
						{
								try
								{
										YaClientData o_CD_Exist = (YaClientData)m_htByID[o_CD.iID];
										if (null != o_CD_Exist)
										{
												m_htByID.Remove(o_CD.iID);
												o_CD.RecreateID();
												m_htByID[o_CD.iID] = o_CD;
										}
										else
										{
												o_CD.RecreateID();
										}
								}
								catch (Exception e)
								{
										MyError.ErrorLog(@"Exception: " + e);
								}
						}
				}

				public virtual void RecreateID(YaClientData o_CD,
				FBScannerLogServer o_Log, bool b_UseMutex)
				{
						if (b_UseMutex)
						{
								lock (this)
								{
										RecreateIDWOMutex(o_CD, o_Log);
								}
						}
						else
						{
								RecreateIDWOMutex(o_CD, o_Log);
						}
				}

				#region member variables
				/// <summary>
				/// OnExistsItem merges an incoming record (o_Param) into the one already stored
				/// (o_Exist). OnNotExistsItem_BeforeInsert builds the record for a missing number
				/// in AtOnNumber.
				/// </summary>
				public delegate void OnExistsItem(ref YaClientData o_Exist, YaClientData o_Param);
				public delegate YaClientData OnNotExistsItem_BeforeInsert(int i_Number);
				#endregion
		}
}
