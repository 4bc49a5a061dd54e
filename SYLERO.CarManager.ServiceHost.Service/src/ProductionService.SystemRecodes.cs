/*
 * Manages production system records: a paged search with soft-delete and status filters, inserts,
 * updates that first save a history snapshot, flag toggles, a status change that can restore
 * values from history, hard deletes, history inserts and single-record lookups. Each method opens
 * and disposes its own SYLEROCarManagerEntities context, so no tracked entities are shared between
 * calls. ModifyProductionSystemRecode saves its snapshot through AddHistoryRecode in a separate
 * context before saving its own changes. The snapshot is therefore committed even if the later
 * save fails. ChangeProductionSystemRecodeStatus later reads the newest of those history rows when
 * a record moves to 已銷毀.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Service
{
	public partial class ProductionService : IService.IProductionService
	{
		public List<ResProductionSystemRecode> SimpleQueryRecode(int pageIdx, int pageSz, string keyword, int status,
			int showHide, out int total)
		{
			try
			{
				using (var entities = new SYLEROCarManagerEntities())
				{
					var datas = entities.ProductionSystemRecodes.Where(i => i.Id > 0);
					// A nonzero showHide lists only soft-deleted rows (IsDelete above 0). Zero
					// lists rows whose IsDelete is 0 or null. A negative IsDelete matches neither
					// branch.
					if (showHide != 0)
						datas = datas.Where(d => d.IsDelete > 0 && d.IsDelete != null);
					else
						datas = datas.Where(d => d.IsDelete == 0 || d.IsDelete == null);
					// A status of -1 means any positive status, so rows with Status 0 (the value
					// AddProductionSystemRecode writes) or null are left out.
					if (status == -1)
					{
						datas = datas.Where(data => data.Status > 0);
					}
					else
					{
						datas = datas.Where(data => data.Status == status);
					}

					if (!string.IsNullOrEmpty(keyword))
					{
						datas = datas.Where(key => key.No.Contains(keyword));
					}

					// The count runs before paging, so total covers every filtered row and not
					// just the returned page.
					total = datas.Count();
					// pageIdx is 1-based; for example, pageIdx 3 with pageSz 20 skips 40 rows and
					// returns rows 41 to 60 in No order.
					datas = datas.OrderBy(sort => sort.No)
						.Skip(pageSz * (pageIdx - 1))
						.Take(pageSz);

					var records = new List<ResProductionSystemRecode>();
					foreach (var recode in datas)
					{
						// ProductionName runs one lookup per row, and a record whose
						// ProductionSystemId matches no system gets a null name.
						records.Add(new ResProductionSystemRecode
						{
							Id = recode.Id,
							ProductionSystemId = recode.ProductionSystemId ?? 0,
							ProductionName = entities.ProductionSystems.Where(p => p.Id == recode.ProductionSystemId).Select(p => p.SystemName).FirstOrDefault(),
							ProductionSystemNo = recode.SystemNo,
							No = recode.No,
							IsScrap = recode.IsScrap ?? 0,
							ProductionSystemRecodeId = recode.Id,
							SystemName = recode.SystemName,
							SystemModel = recode.SystemModel
						});
					}

					return records;
				}
			}
			catch (Exception ex)
			{
				// A bare throw keeps the original stack trace after the exception has been logged.
				Console.WriteLine(ex);
				throw;
			}
		}

		/// <summary>
		/// Inserts a new record with Status forced to 0 and returns its Id, or -1 when nothing was
		/// saved.
		/// </summary>
		public int AddProductionSystemRecode(ResProductionSystemRecode model)
		{
			try
			{
				using (var entities = new SYLEROCarManagerEntities())
				{
					// Only the first ChargerId is stored, and an empty list yields the default
					// value. A DateTime.MinValue date counts as unset and is stored as 1900-01-01.
					var recode = entities.ProductionSystemRecodes.Add(new ProductionSystemRecode()
					{
						ChargerId = model.ChargerId.FirstOrDefault(),
						CheckDate = model.CheckDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.CheckDate,
						DeliverDate =
							model.DeliverDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.DeliverDate,
						InerCheckDate =
							model.InerCheckDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.InerCheckDate,
						IsScrap = model.IsScrap,
						No = model.No,
						ProjectId = model.ProjectId,
						ProductionSystemId = model.ProductionSystemId,
						SystemModel = model.SystemModel,
						SystemName = model.SystemName,
						SystemNo = model.ProductionSystemNo,
						Status = 0,
						State = model.SelftState,
						IsDelete = model.IsDelete,
						IsUsed = model.IsUsed
					});
					// Entity Framework fills recode.Id during SaveChanges, so the new key is only
					// available after a save that reports rows written.
					if (entities.SaveChanges() > 0)
					{
						return recode.Id;
					}

					else
					{
						return -1;
					}
				}
			}
			catch
			{
				throw;
			}
		}

		public bool ModifyProductionSystemRecode(ResProductionSystemRecode model)
		{
			try
			{
				using (var entities = new SYLEROCarManagerEntities())
				{
					var data = entities.ProductionSystemRecodes.FirstOrDefault(p => p.Id == model.Id);
					if (data == null)
					{
						return false;
					}

					// Copies the row's current values before they are overwritten, so the history
					// keeps the prior version.
					var history = new HistoryProductionSystemRecode()
					{
						Status = data.Status,
						State = data.State,
						ProjectId = data.ProjectId,
						IsScrap = data.IsScrap,
						IsDelete = data.IsDelete,
						IsUsed = data.IsUsed,
						SystemName = data.SystemName,
						SystemNo = data.SystemNo,
						SystemModel = data.SystemModel,
						ChargerId = data.ChargerId,
						InerCheckDate = data.InerCheckDate,
						DeliverDate = data.DeliverDate,
						CheckDate = data.CheckDate,
						Remark = data.Remark,
						No = data.No,
						ProductionSystemId = data.ProductionSystemId,
						ProductionSystemRecodeId = data.Id
					};
					// The snapshot goes through the overload that takes the entity and saves in
					// its own context. If it reports -1, the update is abandoned and no fields
					// change.
					if (AddHistoryRecode(history) < 0)
					{
						return false;
					}

					data.No = model.No;
					data.IsScrap = model.IsScrap;
					data.IsDelete = model.IsDelete;
					data.ProjectId = model.ProjectId;
					data.SystemName = model.SystemName;
					data.SystemNo = model.SystemNo;
					data.SystemModel = model.SystemModel;
					data.Status = (int) model.Status;
					data.State = model.SelftState;
					data.ChargerId = model.ChargerId.FirstOrDefault();
					// Unset dates get the same 1900-01-01 substitution as on insert.
					data.InerCheckDate = model.InerCheckDate == DateTime.MinValue
						? new DateTime(1900, 1, 1)
						: model.InerCheckDate;
					data.DeliverDate = model.DeliverDate == DateTime.MinValue
						? new DateTime(1900, 1, 1)
						: model.DeliverDate;
					data.CheckDate =
						model.CheckDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.CheckDate;
					data.Remark = model.Remark;
					// Returns true whenever SaveChanges completes, including when it reports 0
					// rows.
					return entities.SaveChanges() < 0 ? false : true;
				}
			}
			catch
			{
				throw;
			}
		}

		public bool DeleteProductionSystemRecode(int recordId, int isDelete)
		{
			try
			{
				using (var entities = new SYLEROCarManagerEntities())
				{
					var data = entities.ProductionSystemRecodes.FirstOrDefault(p => p.Id == recordId);
					if (data == null)
					{
						return false;
					}

					// A soft delete only sets the flag that SimpleQueryRecode's showHide filter
					// reads. Passing 0 brings the row back into the normal listing.
					data.IsDelete = isDelete;
					return entities.SaveChanges() < 0 ? false : true;
				}
			}
			catch
			{
				throw;
			}
		}

		public bool ScrapProductionSystemRecode(int recordId, int isScrap)
		{
			try
			{
				using (var entities = new SYLEROCarManagerEntities())
				{
					var data = entities.ProductionSystemRecodes.FirstOrDefault(p => p.Id == recordId);
					if (data == null)
					{
						return false;
					}

					// Overwrites IsScrap with the given value and touches no other field.
					data.IsScrap = isScrap;
					return entities.SaveChanges() < 0 ? false : true;
				}
			}
			catch
			{
				throw;
			}
		}

		public bool UseProductionSystemRecode(int recordId, int isUsed)
		{
			try
			{
				using (var entities = new SYLEROCarManagerEntities())
				{
					var data = entities.ProductionSystemRecodes.FirstOrDefault(p => p.Id == recordId);
					if (data == null)
					{
						return false;
					}

					// Overwrites IsUsed with the given value and touches no other field.
					data.IsUsed = isUsed;
					return entities.SaveChanges() < 0 ? false : true;
				}
			}
			catch
			{
				throw;
			}
		}

		public bool ChangeProductionSystemRecodeStatus(ResProductionSystemRecode model)
		{
			try
			{
				using (var entities = new SYLEROCarManagerEntities())
				{
					var record = entities.ProductionSystemRecodes.FirstOrDefault(p => p.Id == model.Id);
					if (record == null)
					{
						return false;
					}

					record.Status = (int) model.Status;
					record.Remark = model.Remark;
					record.State = model.SelftState;
					// For 已銷毀, the dates and State are restored from this record's newest history
					// row, overriding the State set just above. That row is then removed. This
					// branch expects at least one history row; with none, history is null and
					// reading its fields throws.
					if (model.Status == StatueType.已銷毀)
					{
						var history = entities.HistoryProductionSystemRecodes.OrderByDescending(r => r.Id)
							.FirstOrDefault(r => r.ProductionSystemRecodeId == record.Id);
						record.CheckDate = history.CheckDate;
						record.DeliverDate = history.DeliverDate;
						record.InerCheckDate = history.InerCheckDate;
						record.State = history.State;
						entities.HistoryProductionSystemRecodes.Remove(history);
					}

					// SaveChanges reports a count of rows, which is never negative, so a completed
					// save returns true.
					return entities.SaveChanges() >= 0;
				}
			}
			catch
			{
				throw;
			}
		}

		public bool RealDelete(ResProductionSystemRecode model)
		{
			try
			{
				using (var entities = new SYLEROCarManagerEntities())
				{
					var data = entities.ProductionSystemRecodes.FirstOrDefault(p => p.Id == model.Id);
					if (data == null)
					{
						return false;
					}

					// Removes the row itself; this method leaves history rows pointing at the
					// record untouched. It returns true only if the save affected at least one
					// row.
					entities.ProductionSystemRecodes.Remove(data);
					return entities.SaveChanges() > 0;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				throw;
			}
		}

		public int AddHistoryRecode(ResProductionSystemRecode model)
		{
			try
			{
				using (var entities = new SYLEROCarManagerEntities())
				{
					// Builds history from the request model, copying dates as given with no
					// 1900-01-01 substitution. ChargerId[0] requires at least one element.
					var history = new HistoryProductionSystemRecode()
					{
						ProductionSystemRecodeId = model.Id,
						Status = (int?) model.Status,
						ChargerId = model.ChargerId[0],
						CheckDate = model.CheckDate,
						DeliverDate = model.DeliverDate,
						InerCheckDate = model.InerCheckDate,
						No = model.No,
						SystemNo = model.ProductionSystemNo,
						SystemName = model.SystemName,
						IsScrap = model.IsScrap,
						Remark = model.Remark,
						ProjectId = model.ProjectId,
						State = model.SelftState
					};
					entities.HistoryProductionSystemRecodes.Add(history);
					if (entities.SaveChanges() > 0)
					{
						// history.Id is assigned by the database during SaveChanges.
						return history.Id;
					}

					else
					{
						return -1;
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				throw;
			}
		}

		public int AddHistoryRecode(HistoryProductionSystemRecode model)
		{
			try
			{
				using (var entities = new SYLEROCarManagerEntities())
				{
					// This overload is the one ModifyProductionSystemRecode uses. It saves the
					// given entity as-is, and its Id is set after the save.
					entities.HistoryProductionSystemRecodes.Add(model);
					if (entities.SaveChanges() > 0)
					{
						return model.Id;
					}

					else
					{
						return -1;
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				throw;
			}
		}

		/// <summary>
		/// Reads the newest history version of record ID. With no history, null is returned.
		/// </summary>
		public ResProductionSystemRecode QuerySelfByHistoryID(int ID)
		{
			try
			{
				using (var entities = new SYLEROCarManagerEntities())
				{
					// "Newest" means the highest history Id among rows that share this
					// ProductionSystemRecodeId.
					var data = entities.HistoryProductionSystemRecodes.OrderByDescending(r => r.Id)
						.FirstOrDefault(history => history.ProductionSystemRecodeId == ID);
					if (data == null)
					{
						return null;
					}

					var result = ConverToResProductionSystemRecode(data);
					// The converted result gets SelftState from the history row's State, with null
					// read as 0.
					result.SelftState = data.State ?? 0;
					return result;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				throw;
			}
		}

		public ResProductionSystemRecode QuerySelfByID(int ID)
		{
			try
			{
				using (var entities = new SYLEROCarManagerEntities())
				{
					// Returns null when no row has this Id.
					var data = entities.ProductionSystemRecodes.FirstOrDefault(ps => ps.Id == ID);
					if (data != null)
					{
						return ConverToResProductionSystemRecode(data);
					}

					return null;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				throw;
			}
		}

		public ResProductionSystemRecode QueryResProductionSystemRecodeByNo(string No)
		{
			try
			{
				using (var entities = new SYLEROCarManagerEntities())
				{
					// FirstOrDefault has no ordering here, so if several rows share a No, which
					// one comes back is not fixed by this query.
					var data = entities.ProductionSystemRecodes.FirstOrDefault(ps => ps.No == No);
					if (data != null)
					{
						return ConverToResProductionSystemRecode(data);
					}

					return null;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				throw;
			}
		}
	}
}
