/*
 * Reads the key/value rows of the SQLite configuration table and turns them into typed settings
 * for tenders, debugging, order mode and an overlay's position and size. GetAllConfig loads the
 * whole table into a dictionary and keeps it for the adapter's lifetime. Every other getter reads
 * from that dictionary instead of querying the database. Each scalar getter parses its value once
 * and stores it in its own nullable field. When the key is absent or unparsable, or the load
 * failed, the getter returns a hard-coded default instead. Errors are logged through the base
 * adapter's logger rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;

namespace AlohaSatelliteListener.DBAdapters
{
	class ConfigAdapter : DatabaseAdapter
	{
		/// <summary>
		/// Each constant must match a row's key exactly, since the dictionary uses the default
		/// case-sensitive ordinal string comparison.
		/// </summary>
		private static readonly string TENDER_CONFIG_KEY = "tenders";
		private static readonly string DEBUG_CONFIG_KEY = "debug";
		private static readonly string DBTRACING_CONFIG_KEY = "log_all_db_queries";
		private static readonly string ORDERMODE_CONFIG_KEY = "order_mode_id";
		private static readonly string FOH_WORK_TIMEOUT_CONFIG_KEY = "foh_work_timeout";
		private static readonly string FOH_POLLING_FREQUENCY = "foh_polling_frequency";
		private static readonly string FOH_NEW_ORDER_SCREEN_ID = "foh_new_order_screen_id";
		private static readonly string FOH_DECLINE_ITEM_ID = "foh_decline_item_id";
		private static readonly string OVERLAY_TIMEOUT_CONFIG_KEY = "overlay_timeout";
		private static readonly string OVERLAY_X_CONFIG_KEY = "overlay_x";
		private static readonly string OVERLAY_Y_CONFIG_KEY = "overlay_y";
		private static readonly string OVERLAY_WIDTH_CONFIG_KEY = "overlay_width";
		private static readonly string OVERLAY_HEIGHT_CONFIG_KEY = "overlay_height";
		private static readonly string OVERLAY_ID_WIDTH_CONFIG_KEY = "overlay_id_width";
		private static readonly string OVERLAY_SHOW_TENDER_NAME_CONFIG_KEY = "overlay_show_tender_name";

		/// <summary>
		/// Null means no value has been parsed yet. A field is set only when parsing succeeds, so a
		/// missing or bad value is retried and logged again on every call while the default is
		/// returned.
		/// </summary>
		private int? declineItemId = null;
		private int? newOrderScreenId = null;
		private int? pollingFrequency = null;
		private bool? hasDebug = null;
		private bool? hasDbTracing = null;
		private int? orderModeId = null;
		private int? fohWorkTimeout = null;
		private int? overlayTimeout = null;
		private int? overlayX = null;
		private int? overlayY = null;
		private int? overlayHeight = null;
		private int? overlayWidth = null;
		private int? overlayIdWidth = null;
		private bool? overlayShowTenderName = null;

		/// <summary>
		/// Stays null until one load finishes without error and is never refreshed afterwards.
		/// Later edits to the table are therefore not seen by this instance.
		/// </summary>
		private IDictionary<string, string> allConfig = null;

		internal ConfigAdapter(string dbPath)
			: base(dbPath)
		{
		}

		/// <summary>
		/// This result is not cached; the tenders value is split and parsed again on every call.
		/// </summary>
		internal IList<int> GetTendersToIntercept()
		{
			List<int> tenders = new List<int>();
			try
			{
				string tenderStr = "";
				IDictionary<string, string> allValues = GetAllConfig();
				allValues.TryGetValue(TENDER_CONFIG_KEY, out tenderStr);
				// RemoveEmptyEntries drops empty pieces, so ",5,,9" gives [5, 9]. A missing key
				// leaves tenderStr null, and Split then throws; the catch turns that into an empty
				// list.
				string[] rawTenders = tenderStr.Split(new char[] { ',' },
					StringSplitOptions.RemoveEmptyEntries);
				foreach (string tender in rawTenders)
				{
					// A non-numeric piece throws mid-loop. Because the list is declared outside
					// the try, "3,x,7" returns the partial list [3].
					tenders.Add(Int32.Parse(tender));
				}
			}
			catch (Exception ex)
			{
				logger.Error("Exception in ConfigAdapter.GetTendersToIntercept", ex);
			}
			return tenders;
		}

		internal int GetDeclineItemId()
		{
			if (!declineItemId.HasValue)
			{
				try
				{
					IDictionary<string, string> allValues = GetAllConfig();

					string declineItemIdStr = "";
					allValues.TryGetValue(FOH_DECLINE_ITEM_ID, out declineItemIdStr);
					// An absent key sets the out value to null, not the empty initializer, so
					// Int32.Parse throws ArgumentNullException. If GetAllConfig returned null,
					// TryGetValue throws instead. Both cases end in the catch and leave the field
					// unset.
					declineItemId = Int32.Parse(declineItemIdStr);
				}
				catch (Exception ex)
				{
					logger.Error("Error getting declineItemId", ex);
				}
			}

			return declineItemId ?? -1;
		}

		internal int GetNewOrderScreenId()
		{
			if (!newOrderScreenId.HasValue)
			{
				try
				{
					IDictionary<string, string> allValues = GetAllConfig();

					string newOrderScreenIdStr = "";
					allValues.TryGetValue(FOH_NEW_ORDER_SCREEN_ID, out newOrderScreenIdStr);
					newOrderScreenId = Int32.Parse(newOrderScreenIdStr);
				}
				catch (Exception ex)
				{
					logger.Error("Error getting newOrderScreenId", ex);
				}
			}

			return newOrderScreenId ?? 1;
		}

		internal int GetFohPollingFrequency()
		{
			if (!pollingFrequency.HasValue)
			{
				try
				{
					IDictionary<string, string> allValues = GetAllConfig();
					string pollingFrequencyStr = "";
					allValues.TryGetValue(FOH_POLLING_FREQUENCY,
						out pollingFrequencyStr);

					pollingFrequency = 
						Int32.Parse(pollingFrequencyStr);
				}
				catch (Exception ex)
				{
					logger.Error(
						"Exception in ConfigAdapter.GetFohPollingFrequency",
						ex);
				}
			}
			// 500 is only a fallback and is not stored, so a later call will still pick up a
			// parsable value. The getters below follow the same pattern, each with its own
			// fallback.
			return pollingFrequency ?? 500;
		}

		internal bool GetDebug()
		{
			if (!hasDebug.HasValue)
			{
				try
				{
					IDictionary<string, string> allValues = GetAllConfig();
					string debugStr = "";
					allValues.TryGetValue(DEBUG_CONFIG_KEY, out debugStr);

					// bool.Parse accepts "True" or "False" in any letter case. Values such as "1"
					// or "yes" throw, and the default false is returned.
					hasDebug = bool.Parse(debugStr);
				}
				catch (Exception ex)
				{
					logger.Error("Exception in ConfigAdapter.GetDebug", ex);
				}
			}
			return hasDebug ?? false;
		}

		internal bool GetDBTracing()
		{
			if (!hasDbTracing.HasValue)
			{
				try
				{
					IDictionary<string, string> allValues = GetAllConfig();
					string dbTracingStr = "";
					allValues.TryGetValue(DBTRACING_CONFIG_KEY, out dbTracingStr);

					hasDbTracing = bool.Parse(dbTracingStr);
				}
				catch (Exception ex)
				{
					logger.Error("Exception in ConfigAdapter.GetDBTracing", ex);
				}
			}
			return hasDbTracing ?? false;
		}

		internal int GetOrderModeId()
		{
			if (!orderModeId.HasValue)
			{
				try
				{
					IDictionary<string, string> allValues = GetAllConfig();
					string orderModeStr = "";
					allValues.TryGetValue(ORDERMODE_CONFIG_KEY, out orderModeStr);

					orderModeId = int.Parse(orderModeStr);
				}
				catch (Exception ex)
				{
					logger.Error("Exception in ConfigAdapter.GetOrderModeId",
						ex);
				}
			}
			return orderModeId ?? 0;
		}

		internal int GetFohWorkTimeout()
		{
			if (!fohWorkTimeout.HasValue)
			{
				try
				{
					IDictionary<string, string> allValues = GetAllConfig();
					string timeoutStr = "";
					allValues.TryGetValue(FOH_WORK_TIMEOUT_CONFIG_KEY, out timeoutStr);

					fohWorkTimeout = int.Parse(timeoutStr);
				}
				catch (Exception ex)
				{
					logger.Error(
						"Exception in ConfigAdapter.GetFohWorkTimeout", ex);
				}
            }
            return fohWorkTimeout ?? 30;
        }

		internal int GetOverlayTimeout()
		{
			if (!overlayTimeout.HasValue)
			{
				try
				{
					IDictionary<string, string> allValues = GetAllConfig();
					string timeoutStr = "";
					allValues.TryGetValue(OVERLAY_TIMEOUT_CONFIG_KEY, out timeoutStr);

					overlayTimeout = int.Parse(timeoutStr);
				}
				catch (Exception ex)
				{
					logger.Error(
						"Exception in ConfigAdapter.GetOverlayTimeout", ex);
				}
            }
            return overlayTimeout ?? 30;
        }

		internal int GetOverlayX()
		{
			if (!overlayX.HasValue)
			{
				try
				{
					IDictionary<string, string> allValues = GetAllConfig();
					string overlayXStr = "";
					allValues.TryGetValue(OVERLAY_X_CONFIG_KEY, out overlayXStr);

					overlayX = int.Parse(overlayXStr);
				}
				catch (Exception ex)
				{
					logger.Error(
						"Exception in ConfigAdapter.GetOverlayX", ex);
				}
            }
            return overlayX ?? 7;
        }

		internal int GetOverlayY()
		{
			if (!overlayY.HasValue)
			{
				try
				{
					IDictionary<string, string> allValues = GetAllConfig();
					string overlayYStr = "";
					allValues.TryGetValue(OVERLAY_Y_CONFIG_KEY, out overlayYStr);

					overlayY = int.Parse(overlayYStr);
				}
				catch (Exception ex)
				{
					logger.Error(
						"Exception in ConfigAdapter.GetOverlayY", ex);
				}
            }
            return overlayY ?? 500;
        }

		internal int GetOverlayHeight()
		{
			if (!overlayHeight.HasValue)
			{
				try
				{
					IDictionary<string, string> allValues = GetAllConfig();
					string overlayHeightStr = "";
					allValues.TryGetValue(OVERLAY_HEIGHT_CONFIG_KEY, out overlayHeightStr);

					overlayHeight = int.Parse(overlayHeightStr);
				}
				catch (Exception ex)
				{
					logger.Error(
						"Exception in ConfigAdapter.GetOverlayHeight", ex);
				}
            }
            return overlayHeight ?? 45;
        }

		internal int GetOverlayWidth()
		{
			if (!overlayWidth.HasValue)
			{
				try
				{
					IDictionary<string, string> allValues = GetAllConfig();
					string overlayWidthStr = "";
					allValues.TryGetValue(OVERLAY_WIDTH_CONFIG_KEY, out overlayWidthStr);

					overlayWidth = int.Parse(overlayWidthStr);
				}
				catch (Exception ex)
				{
					logger.Error(
						"Exception in ConfigAdapter.GetOverlayWidth", ex);
				}
            }
            return overlayWidth ?? 340;
        }

		internal int GetOverlayIdWidth()
		{
			if (!overlayIdWidth.HasValue)
			{
				try
				{
					IDictionary<string, string> allValues = GetAllConfig();
					string overlayIdWidthStr = "";
					allValues.TryGetValue(OVERLAY_ID_WIDTH_CONFIG_KEY, out overlayIdWidthStr);

					overlayIdWidth = int.Parse(overlayIdWidthStr);
				}
				catch (Exception ex)
				{
					logger.Error(
						"Exception in ConfigAdapter.GetOverlayIdWidth", ex);
				}
            }
            return overlayIdWidth ?? 40;
        }

		internal bool GetOverlayShowTenderName()
		{
			if (!overlayShowTenderName.HasValue)
			{
				try
				{
					IDictionary<string, string> allValues = GetAllConfig();
					string showTenderNameStr = "";
					allValues.TryGetValue(OVERLAY_SHOW_TENDER_NAME_CONFIG_KEY, out showTenderNameStr);

					overlayShowTenderName = bool.Parse(showTenderNameStr);
				}
				catch (Exception ex)
				{
					logger.Error(
						"Exception in ConfigAdapter.GetOverlayShowTenderName", ex);
				}
            }
            return overlayShowTenderName ?? false;
        }

		/// <summary>
		/// Runs one unparameterised SELECT and copies every row into a fresh dictionary. The
		/// dictionary is stored in allConfig only after the reader is fully consumed, so a failure
		/// partway leaves the cache null and the next call queries again.
		/// </summary>
		internal IDictionary<string, string> GetAllConfig()
		{
			if (allConfig == null)
			{
				try
				{
					IDictionary<string, string> configValues
						= new Dictionary<string, string>();
					string sql = "SELECT key, value from configuration;";
					using(var reader = ExecuteReader(sql, new SQLiteParameter[0]))
					{
						// There may be a lot of these, iterate and call it good
						while (reader.Read())
						{
							// Dictionary.Add throws on a repeated key, so two rows with the same
							// key fail the whole load, and nothing is cached.
							configValues.Add(reader.GetString(0), reader.GetString(1));
						}
					}
					allConfig = configValues;
				}
				catch (Exception ex)
				{
					logger.Error("Error while getting configdata.", ex);
				}
			}
			// Null after a failed load, so a caller must handle a null dictionary. The getters
			// above handle it only through their catch blocks.
			return allConfig;
		}
	}
}
