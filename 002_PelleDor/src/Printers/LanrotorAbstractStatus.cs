/*
 * Keeps a printer's status as a tree of builder nodes (power, materials, info, status and
 * notifications) and exposes a built snapshot of that tree through Root. Values arrive in two
 * ways. UpdateLeafNodeByAd copies fields from an AdCustomData payload. RequestUpdate starts a
 * thread that queries the printer's getters, retries failed reads, writes the results and rebuilds
 * Root. Both paths find nodes by dot-joined path ids, so the ids given at construction and the
 * switch cases must stay in step. RequestNodeCanceledMap is shared by CancelUpdate and the retry
 * loop, so a caller can stop retries already in progress.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using PelleDor.LoggerUtils;
using PelleDor.Printers.BleAd;
using PelleDor.Printers.Responses;
using PelleDor.Status;
using PelleDor.Utils;
using static PelleDor.Utils.DataTransferHelper;

namespace PelleDor.Printers
{
	/// <summary>
	/// Base status model for a printer; derived classes supply SetNotify, and the constructor fixes
	/// the tree shape.
	/// </summary>
	public abstract class LanrotorAbstractStatus : IStatus
	{
		/// <summary>
		/// Printer whose connection state, name, address and getter methods the update thread uses.
		/// </summary>
		public LanrotorAbstractPrinter Printer;

		public const string IdRoot = "root";
		/// <summary>
		/// Top of the tree; building it produces the snapshot stored in Root.
		/// </summary>
		protected StatusMapBuilder root;

		public const string IdPower = "power";
		public const string IdBatteryPercentage = "battery_percentage";
		public const string IdPowerConnected = "power_connected";
		public const string IdBatteryType = "battery_type";
		protected StatusMapBuilder power;
		protected StatusFieldBuilder<decimal?> batteryPercentage;
		protected StatusFieldBuilder<bool?> powerConnected;
		protected StatusFieldBuilder<string> batteryType;

		public const string IdMaterials = "materials";
		public const string IdPovxMaterial = "povx_material";
		public const string IdPaperType = "paper_type";
		public const string IdPaperWidth = "paper_width";
		public const string IdPaperColor = "paper_color";
		public const string IdRibbonColor = "ribbon_color";
		/// <summary>
		/// Array node holding a single map, povxMaterial, whose children carry the material fields.
		/// </summary>
		protected StatusArrayBuilder materials;
		protected StatusMapBuilder povxMaterial;
		protected StatusFieldBuilder<MaterialTypeEnum> paperType;
		protected StatusFieldBuilder<float> paperWidth;
		protected StatusFieldBuilder<MaterialColorEnum> paperColor;
		protected StatusFieldBuilder<MaterialColorEnum> ribbonColor;

		public const string IdOrderNumber = "order_number";
		public const string IdIsPrecut = "is_precut";
		public const string IdMaterialLeft = "material_left";
		protected StatusFieldBuilder<string> orderNumber;
		protected StatusFieldBuilder<bool?> isPrecut;
		protected StatusFieldBuilder<int?> materialLeft;
		
		public const string IdInfo = "info";
		public const string IdModelName = "model_name";
		public const string IdSerialNumber = "serial_number";
		readonly StatusMapBuilder info;
		readonly StatusFieldBuilder<string> modelName;
		readonly StatusFieldBuilder<string> serialNumber;

		public const string IdStatus = "status";
		public const string IdFirmwareVersion = "firmware_version";
		public const string IdIsConnectable = "is_connectable";
		readonly StatusMapBuilder status;
		readonly StatusFieldBuilder<string> firmwareVersion;
		readonly StatusFieldBuilder<bool?> isConnectable;
		public const string IdNotifications = "notifications";
		public const string IdErrorTrayIsOpen = "tray_is_open";
		public const string IdErrorMaterialInvalid = "material_invalid";
		public const string IdErrorScissor = "scissor_error";
		/// <summary>
		/// Array of three notification fields; none is listed in AllNodes or LeafNodes, so
		/// FindNodeById never returns them and RequestUpdate or CancelUpdate on their ids does
		/// nothing.
		/// </summary>
		protected StatusArrayBuilder notifications;
		protected StatusFieldBuilder<bool?> trayIsOpen;
		protected StatusFieldBuilder<bool?> scissorError;
		protected StatusFieldBuilder<bool?> materialInvalid;


        /// <summary>
        /// Snapshot of the tree, replaced as a whole by PublishChanges; values written to builders
        /// show up here only after that call.
        /// </summary>
        public IStatusMap Root { get; set; }
        /// <summary>
        /// Raised on the update thread when WorkThreadForRequestUpdate catches an exception, not on
        /// the thread that called RequestUpdate.
        /// </summary>
        public EventHandler<Exception> RequestUpdateError { get; set; }

        public abstract bool SetNotify(string id, bool notify);

        /// <summary>
        /// The 14 value fields outside notifications; UpdateRequestNodes filters this list to
        /// choose what to query.
        /// </summary>
        public List<StatusNodeBuilder> LeafNodes { get; set; }
        /// <summary>
        /// The 20 nodes searched by FindNodeById, in tree order with each map before its children;
        /// notifications and its fields are left out.
        /// </summary>
        public List<StatusNodeBuilder> AllNodes { get; set; }

		/// <summary>
		/// Cancel flag per node id, seeded false for every node in AllNodes whose isNotifiable is
		/// not true; RequestAndUpdate reads it between retries.
		/// </summary>
		public ConcurrentDictionary<string, bool> RequestNodeCanceledMap { get; set; }

		public LanrotorAbstractStatus(LanrotorAbstractPrinter printer)
		{
			Printer = printer;
			// Ids are dot-joined paths, e.g. Join("power", "battery_percentage") gives
			// "power.battery_percentage"; the switch cases in the update methods build the same
			// strings, so a renamed id must change in both places.
			root = new StatusMapBuilder(IdRoot, null);

			power = new StatusMapBuilder(IdPower, true);
			root.AddNode(IdPower, power);
			power.AddNode(IdBatteryPercentage, batteryPercentage = new StatusFieldBuilder<decimal?>(Join(IdPower, IdBatteryPercentage), true));
			power.AddNode(IdPowerConnected, powerConnected = new StatusFieldBuilder<bool?>(Join(IdPower, IdPowerConnected), true));
			power.AddNode(IdBatteryType, batteryType = new StatusFieldBuilder<string>(Join(IdPower, IdBatteryType), true));

			// The material fields below get three-part ids such as
			// "materials.povx_material.paper_type".
			materials = new StatusArrayBuilder(IdMaterials, null);
			povxMaterial = new StatusMapBuilder(Join(IdMaterials, IdPovxMaterial), null);
			materials.AddNode(povxMaterial);
			root.AddNode(IdMaterials, materials);
			povxMaterial.AddNode(IdPaperType, paperType = new StatusFieldBuilder<MaterialTypeEnum>(Join(IdMaterials, IdPovxMaterial, IdPaperType), false));
			povxMaterial.AddNode(IdPaperWidth, paperWidth = new StatusFieldBuilder<float>(Join(IdMaterials, IdPovxMaterial, IdPaperWidth), false));
			povxMaterial.AddNode(IdPaperColor, paperColor = new StatusFieldBuilder<MaterialColorEnum>(Join(IdMaterials, IdPovxMaterial, IdPaperColor), false));
			povxMaterial.AddNode(IdRibbonColor, ribbonColor = new StatusFieldBuilder<MaterialColorEnum>(Join(IdMaterials, IdPovxMaterial, IdRibbonColor),false));
			povxMaterial.AddNode(IdOrderNumber, orderNumber = new StatusFieldBuilder<string>(Join(IdMaterials, IdPovxMaterial, IdOrderNumber), true));
			povxMaterial.AddNode(IdIsPrecut, isPrecut = new StatusFieldBuilder<bool?>(Join(IdMaterials, IdPovxMaterial, IdIsPrecut), true));
			povxMaterial.AddNode(IdMaterialLeft, materialLeft = new StatusFieldBuilder<int?>(Join(IdMaterials, IdPovxMaterial, IdMaterialLeft), true));
			
			info = new StatusMapBuilder(IdInfo, false);
			root.AddNode(IdInfo, info);
			info.AddNode(IdModelName, modelName = new StatusFieldBuilder<string>(Join(IdInfo, IdModelName), false));
			info.AddNode(IdSerialNumber, serialNumber = new StatusFieldBuilder<string>(Join(IdInfo, IdSerialNumber), false));

			status = new StatusMapBuilder(IdStatus, false);
			root.AddNode(IdStatus, status);
			status.AddNode(IdFirmwareVersion, firmwareVersion = new StatusFieldBuilder<string>(Join(IdStatus, IdFirmwareVersion), false));
			status.AddNode(IdIsConnectable, isConnectable = new StatusFieldBuilder<bool?>(Join(IdStatus, IdIsConnectable), true));
			
			notifications = new StatusArrayBuilder(IdNotifications, true);
			root.AddNode(IdNotifications, notifications);
			// Each notification carries fixed properties (priority, code, text and resource key)
			// alongside its boolean value.
			trayIsOpen = new StatusFieldBuilder<bool?>(Join(IdNotifications, IdErrorTrayIsOpen), true);
			trayIsOpen
				.AddProperty("priority", 8)
				.AddProperty("message_code", 123)
				.AddProperty("message", "Printer tray is open, insert material and close tray to continue printing")
				.AddProperty("message_res", "povx.status.notifications.tray_is_open");
			notifications.AddNode(trayIsOpen);
			// Starts hidden; MarkNotificationIsRemoved can later un-remove it.
			trayIsOpen.SetRemoved(true);
			materialInvalid = new StatusFieldBuilder<bool?>(Join(IdNotifications, IdErrorMaterialInvalid), true);
			materialInvalid
				.AddProperty("priority", 9)
				.AddProperty("message_code", 124)
				.AddProperty("message", "Material is invalid, insert material and close tray to continue printing")
				.AddProperty("message_res", "povx.status.notifications.material_invalid");
			notifications.AddNode(materialInvalid);
			materialInvalid.SetRemoved(true);
			scissorError = new StatusFieldBuilder<bool?>(Join(IdNotifications, IdErrorScissor), true);
			scissorError
				.AddProperty("priority", 10)
				.AddProperty("message_code", 125)
				.AddProperty("message", "Scissor is error")
				.AddProperty("message_res", "povx.status.notifications.scissor_error");
			notifications.AddNode(scissorError);
			scissorError.SetRemoved(true);

			// Order matters: the node lists and the cancel map must exist before Root is first
			// built and before any update thread calls FindNodeById.
			InitLeafNodes();
			InitAllNodes();
			RestoreStatusValues();
			// The first snapshot is built with false, while PublishChanges later passes true.
			Root = root.Build(false) as IStatusMap;
		}


        private void InitLeafNodes()
        {
            LeafNodes = new List<StatusNodeBuilder>();
            LeafNodes.Add(powerConnected);
            LeafNodes.Add(batteryPercentage);
            LeafNodes.Add(batteryType);
            LeafNodes.Add(paperType);
            LeafNodes.Add(paperWidth);
            LeafNodes.Add(paperColor);
            LeafNodes.Add(ribbonColor);
            LeafNodes.Add(orderNumber);
            LeafNodes.Add(isPrecut);
            LeafNodes.Add(materialLeft);
            LeafNodes.Add(modelName);
            LeafNodes.Add(serialNumber);
            LeafNodes.Add(firmwareVersion);
            LeafNodes.Add(isConnectable);
        }

        private void InitAllNodes()
        {
            AllNodes = new List<StatusNodeBuilder>();
			RequestNodeCanceledMap = new ConcurrentDictionary<string, bool>();

            AllNodes.Add(root);
            AllNodes.Add(power);
            AllNodes.Add(powerConnected);
            AllNodes.Add(batteryPercentage);
            AllNodes.Add(batteryType);
            AllNodes.Add(materials);
            AllNodes.Add(povxMaterial);
			AllNodes.Add(paperType);
			AllNodes.Add(paperWidth);
			AllNodes.Add(paperColor);
			AllNodes.Add(ribbonColor);
			AllNodes.Add(orderNumber);
            AllNodes.Add(isPrecut);
            AllNodes.Add(materialLeft);

			AllNodes.Add(info);
			AllNodes.Add(modelName);
            AllNodes.Add(serialNumber);
            AllNodes.Add(status);
            AllNodes.Add(firmwareVersion);
            AllNodes.Add(isConnectable);

			// Only nodes not marked notifiable can be canceled; keys are path ids, so subtree
			// lookups can match them by substring.
			foreach (StatusNodeBuilder statusNodeBuilder in AllNodes)
			{
                if (statusNodeBuilder.isNotifiable != true)
				{
					RequestNodeCanceledMap.TryAdd(statusNodeBuilder.id, false);
				}
			}
        }

		/// <summary>
		/// Marks all three notifications removed so the first snapshot shows none of them.
		/// </summary>
		private void RestoreStatusValues()
		{
			trayIsOpen.SetRemoved(true);
			materialInvalid.SetRemoved(true);
			scissorError.SetRemoved(true);
		}

		private string Join(params string[] ids)
		{
			return string.Join(".", ids);
		}

        /// <summary>
        /// Sets cancel flags for the node and, for root or a map or array, for its descendants;
        /// returns false when the id is unknown or notifiable.
        /// </summary>
        public bool CancelUpdate(string id)
        {
            return MarkRequestCanceled(id, true);
        }

        /// <summary>
        /// Used by CancelUpdate with true and by the update thread with false, which clears earlier
        /// cancels before a new request. TryUpdate with comparand !isCanceled flips only entries
        /// that hold the opposite value, and the method returns true even if nothing changed.
        /// </summary>
        private bool MarkRequestCanceled(string id, bool isCanceled)
        {
            StatusNodeBuilder node = FindNodeById(id);
            if (node != null && node.isNotifiable != true)
            {
                try
                {
                    // Root covers every entry in the map.
                    if (id == IdRoot)
                    {
                        foreach (KeyValuePair<string, bool> item in RequestNodeCanceledMap)
                        {
                            RequestNodeCanceledMap.TryUpdate(item.Key, isCanceled, !isCanceled);
                        }
                    }
                    else if (node.GetType() == typeof(StatusMapBuilder) || node.GetType() == typeof(StatusArrayBuilder))
                    {
                        foreach (KeyValuePair<string, bool> item in RequestNodeCanceledMap)
                        {
                            // Substring match on path ids: canceling "materials" reaches
                            // "materials.povx_material" and every "materials.povx_material.*"
                            // field.
                            if (item.Key.Contains(node.id))
                            {
                                RequestNodeCanceledMap.TryUpdate(item.Key, isCanceled, !isCanceled);
                            }
                        }
                    }
                    else
                    {
                        // A leaf whose isNotifiable is null passes the outer check but is skipped
                        // here.
                        if (node.isNotifiable == false)
                        {
                            RequestNodeCanceledMap.TryUpdate(node.id, isCanceled, !isCanceled);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Returns false after logging; flags flipped before the exception stay
                    // flipped.
                    Logger.Error(e.ToString());
                    return false;
                }

                return true;
            }
            return false;
        }
        private void OnReqestUpdateError(Exception e)
        {
            RequestUpdateError?.Invoke(this, e);
        }

        /// <summary>
        /// Thread body for RequestUpdate; lock(this) serializes concurrent requests, so their
        /// printer queries and writes do not interleave.
        /// </summary>
        private void WorkThreadForRequestUpdate(object Id)
        {
            try
            {
                string id = (string)Id;
                StatusNodeBuilder node = FindNodeById(id);

                if (node != null && node.isNotifiable != true)
                {
                    lock (this)
                    {
                        if (Printer.ConnectionModule.IsConnected)
                        {
                            // Clears any earlier cancel on this subtree so the new request can
                            // retry; a CancelUpdate after this point still stops the retries.
                            MarkRequestCanceled(id, false);
                            UpdateRequestNodes(id, node);
                            // Rebuilds Root once, after all requested fields are written.
                            PublishChanges();
                        }
                        else
                        {
                            // No retry and no error event here; the request just ends.
                            Logger.Warn("Can not connect to the Printer:" + Printer.Name + "," + Printer.Address);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors, including a failed cast of Id, are logged and raised through
                // RequestUpdateError instead of being thrown, since nothing waits on this thread.
                Logger.Error(e.ToString());
                OnReqestUpdateError(e);
            }
        }

        /// <summary>
        /// Starts a new thread on every call and returns true at once, whether or not the id exists
        /// or the printer is connected.
        /// </summary>
        public bool RequestUpdate(string id)
        {
            Thread thread = new Thread(new ParameterizedThreadStart(WorkThreadForRequestUpdate));
            thread.Start(id);
            return true;
        }


        /// <summary>
        /// Shows a notification (value true, removed false) or hides it (value false, removed
        /// true), but only when the field's isNotifiable is true. The case labels join without a
        /// dot, e.g. "notificationstray_is_open". Nothing is published, so Root changes only after
        /// PublishChanges.
        /// </summary>
        public void MarkNotificationIsRemoved(string id, bool isRemoved)
        {
            switch (id)
            {
                case IdNotifications + "tray_is_open":
                    if(trayIsOpen.isNotifiable == true)
	                {
                        Logger.Info("trayIsOpen set Removed " + isRemoved);
                        trayIsOpen.SetValue(!isRemoved)
                     .SetLastSyncTime(GetTimestamp());
                        trayIsOpen.SetRemoved(isRemoved);
	                }
                     
	                break;
                case IdNotifications + "material_invalid":
                    if(materialInvalid.isNotifiable == true)
                    {
                        Logger.Info("materialInvalid set Removed " + isRemoved);
                        materialInvalid.SetValue(!isRemoved)
                        .SetLastSyncTime(GetTimestamp());
                        materialInvalid.SetRemoved(isRemoved);
                    }
                  
                    break;
                case IdNotifications + "scissor_error":
                    if(scissorError.isNotifiable == true)
                    {
                        Logger.Info("scissorError set Removed " + isRemoved);
                        scissorError.SetValue(!isRemoved)
                        .SetLastSyncTime(GetTimestamp());
                        scissorError.SetRemoved(isRemoved);
                    }
                    break;
                default: 
                    break;
            }
        }
        /// <summary>
        /// Replaces Root with a fresh build of the whole tree, making builder values written since
        /// the last call visible.
        /// </summary>
        public void PublishChanges()
        {
            Root = root.Build(true) as IStatusMap;
        }



        /// <summary>
        /// Picks the fields to query: all of them for root, those whose id contains the map or
        /// array id, or else the single node. Only fields whose isNotifiable is false are queried.
        /// </summary>
        private void UpdateRequestNodes(string id, StatusNodeBuilder node)
        {

            if (id == IdRoot)
            {
                foreach (StatusNodeBuilder field in LeafNodes)
                {
                    if(field.isNotifiable == false)
                    {
                        UpdateLeafNodeByRequest(field);
                    }
     
                }
            }
            else if (node.GetType() == typeof(StatusMapBuilder) || node.GetType() == typeof(StatusArrayBuilder))
            {
                foreach (StatusNodeBuilder field in LeafNodes)
                {
                    if (field.id.Contains(node.id))
                    {
                        if (field.isNotifiable == false)
                        {
                            UpdateLeafNodeByRequest(field);
                        }
                    }
                }
            }
            else
            {
                if (node.isNotifiable == false)
                {
                    UpdateLeafNodeByRequest(node);
                }
            }


        }

        /// <summary>
        /// Copies advertisement values into seven fields; other ids, such as the paper and info
        /// fields, are ignored. Nothing is published here.
        /// </summary>
        public void UpdateLeafNodeByAd(StatusNodeBuilder leafNode, AdCustomData adCustomData)
        {
            switch (leafNode.id)
            {
                case (IdPower + "." + IdBatteryPercentage):
                    UpdateLeafNodeByAd(leafNode, adCustomData, (decimal?)adCustomData.PowerStatus.BatteryCapacity);
                    break;
                case (IdPower + "." + IdPowerConnected):
                    UpdateLeafNodeByAd(leafNode, adCustomData, (bool?)adCustomData.PowerStatus.AdapterInUse);
                    break;
                case (IdPower + "." + IdBatteryType):
                    // Dry battery wins if both flags are set; with neither set, the value is the
                    // name of NoBattery.
                    UpdateLeafNodeByAd(leafNode, adCustomData,
                        (adCustomData.PowerStatus.DryBatteryInUse ? BleAd.enums.BatteryEnum.DryBattery.ToString() :
                        (adCustomData.PowerStatus.LiBatteryInUse ? BleAd.enums.BatteryEnum.LiBattery.ToString() :
                        BleAd.enums.BatteryEnum.NoBattery.ToString())));
                    break;
                case (IdMaterials + "." + IdPovxMaterial + "." + IdOrderNumber):
                    UpdateLeafNodeByAd(leafNode, adCustomData, (string)adCustomData.ArtNoStatus.ArtNo);
                    break;
                case (IdMaterials + "." + IdPovxMaterial + "." + IdIsPrecut):
                    UpdateLeafNodeByAd(leafNode, adCustomData, (bool?)adCustomData.MaterialLeftStatus.IsDieCuttingLabel);
                    break;
                case (IdMaterials + "." + IdPovxMaterial + "." + IdMaterialLeft):
                    UpdateLeafNodeByAd(leafNode, adCustomData, (int?)adCustomData.MaterialLeftStatus.Length);
                    break;
                case (IdStatus + "." + IdIsConnectable):
                    UpdateLeafNodeByAd(leafNode, adCustomData, (bool?)adCustomData.IsConnectable);
                    break;

                default:
                    break;
            }
        }

		/// <summary>
		/// Queries the printer for the seven fields that only a request fills. It makes one call
		/// per field and hands the result to RequestAndUpdate for retries; other ids, such as the
		/// power fields and order number, are left alone.
		/// </summary>
		public void UpdateLeafNodeByRequest(StatusNodeBuilder leafNode)
        {
			// Up to 5 retries after the first call, so at most 6 queries per field.
			int tryRateMax = 5;

			switch (leafNode.id)
            {
                
                
                case (IdMaterials + "." + IdPovxMaterial + "." + IdPaperType):
                    var paperType = Printer.GetPaperType();
                    paperType = RequestAndUpdate(paperType, MaterialTypeEnum.Invalid, tryRateMax, leafNode, "PaperType", Printer.GetPaperType);
                    break;
                case (IdMaterials + "." + IdPovxMaterial + "." + IdPaperWidth):
                    var paperWidth = Printer.GetPaperWidth();
                    // -1 is the failure sentinel for the width.
                    paperWidth = RequestAndUpdate(paperWidth, -1, tryRateMax, leafNode, "PaperWidth", Printer.GetPaperWidth);
                    break;
				case (IdMaterials + "." + IdPovxMaterial + "." + IdPaperColor):
					var paperColor = Printer.GetPaperColor();
					paperColor = RequestAndUpdate(paperColor, MaterialColorEnum.Invalid, tryRateMax, leafNode, "PaperColor", Printer.GetPaperColor);
                    break;
				case (IdMaterials + "." + IdPovxMaterial + "." + IdRibbonColor):
					var ribbonColor = Printer.GetRibbonColor();
					ribbonColor = RequestAndUpdate(ribbonColor, MaterialColorEnum.Invalid, tryRateMax, leafNode, "RibbonColor", Printer.GetRibbonColor);
                    break;

                
                case (IdInfo + "." + IdModelName):
                    var modelName = Printer.GetModelName();
                    // With null as the sentinel, RequestAndUpdate never retries: a null result
                    // ends the loop and is written as the value.
                    modelName = RequestAndUpdate(modelName, null, tryRateMax, leafNode, "ModelName", Printer.GetModelName);
                    break;
                case (IdInfo + "." + IdSerialNumber):
                    var serialNumber = Printer.GetSerialNumber();
                    serialNumber = RequestAndUpdate(serialNumber, null, tryRateMax, leafNode, "SerialNumber", Printer.GetSerialNumber);
                    break;
                case (IdStatus + "." + IdFirmwareVersion):
                    var firmwareVersion = Printer.GetFirmwareVersion();
                    firmwareVersion = RequestAndUpdate(firmwareVersion, null, tryRateMax, leafNode, "FirmwareVersion", Printer.GetFirmwareVersion);
                    break;

                default:
                    break;
            }
        }

		/// <summary>
		/// Throws LanrotorException when a non-null result equals the sentinel; otherwise writes
		/// the value with a fresh sync time.
		/// </summary>
		private void ExecuteUpdateLeafNode<T>(StatusNodeBuilder leafNode, T requestResult, T invalidResult)
		{
			if (requestResult != null && requestResult.Equals(invalidResult))
			{
				throw new LanrotorException("Request update failed");
			}
			UpdateLeafNodeByRequest(leafNode, requestResult);
		}
		
		/// <summary>
		/// Re-queries while the result is non-null and equals invalidResult, up to tryRequestTimes
		/// times. Example with 5: the first call returns Invalid, and retries count the budget down
		/// to 0. If the sixth result is still Invalid, the check at 0 returns invalidResult and the
		/// field keeps its old value. A set cancel flag also returns early without writing.
		/// </summary>
		private T RequestAndUpdate<T>(T requestResult, T invalidResult, int tryRequestTimes, StatusNodeBuilder leafNode, 
			string actionName, RequestApiDelegate<T> requestMethod)
		{
			while(requestResult != null && requestResult.Equals(invalidResult))
			{
				Logger.Info($"Get {actionName} timeout, Try count left:{tryRequestTimes}");
				if (tryRequestTimes == 0)
				{
					return invalidResult;
				}

				// The indexer throws KeyNotFoundException for an absent id; fields reaching here
				// were seeded in InitAllNodes.
				if (RequestNodeCanceledMap[leafNode.id])
				{
					Logger.Info($"Get {actionName} has been canceled manually for requesting value of{leafNode.id}");
					return invalidResult;
				}

				tryRequestTimes--;
				requestResult = requestMethod();
			}
            // Reached with either a valid result or null, and both are written.
            ExecuteUpdateLeafNode<T>(leafNode, requestResult, invalidResult);
			return requestResult;
		}

        /// <summary>
        /// Writes only when the builder's type argument is exactly T; on a mismatch, e.g. an int
        /// passed for a float field, it writes nothing and raises no error.
        /// </summary>
        public void UpdateLeafNodeByRequest<T>(StatusNodeBuilder leafNode, T data)
        {
            StatusFieldBuilder<T> converttedStatusFieldBuilder;
            if (leafNode is StatusFieldBuilder<T>)
            {
                converttedStatusFieldBuilder = leafNode as StatusFieldBuilder<T>;
                converttedStatusFieldBuilder.SetValue(data)
                   .SetLastSyncTime(GetTimestamp());
            }
        }

        /// <summary>
        /// Same exact-type rule as the request variant; it also skips the write when the payload's
        /// ErrorStatus.StatusValid is false.
        /// </summary>
        private void UpdateLeafNodeByAd<T>(StatusNodeBuilder leafNode,AdCustomData adCustomData, T data)
        {
            StatusFieldBuilder<T> converttedStatusFieldBuilder;
            if (leafNode is StatusFieldBuilder<T>)
            {
                if (adCustomData.ErrorStatus.StatusValid)
                {
                    converttedStatusFieldBuilder = leafNode as StatusFieldBuilder<T>;
                    converttedStatusFieldBuilder.SetValue(data)
                        .SetLastSyncTime(GetTimestamp());
                }
            }
        }

        /// <summary>
        /// Linear search of AllNodes that returns the first exact id match, or null, which callers
        /// treat as an unknown id.
        /// </summary>
        protected StatusNodeBuilder FindNodeById(string id)
        {
            StatusNodeBuilder node = null;
            foreach (StatusNodeBuilder statusFieldBuilder in AllNodes)
            {
                if (statusFieldBuilder.id == id)
                {
                    node = statusFieldBuilder;
                    break;
                }
            }
            return node;
        }

		/// <summary>
		/// Parameterless printer getter that RequestAndUpdate calls for each retry.
		/// </summary>
		private delegate T RequestApiDelegate<T>();
	}
}
