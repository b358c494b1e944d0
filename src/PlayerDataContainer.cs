using UnityEngine;
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using UniRx;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// Stores column-major structured data.
///
/// Saves to a binary format through the local save provider, using the CLZF2 compression format.
/// </summary>
public class PlayerDataContainer {

	public class ItemTransaction {

		public string txId;
		public string itemId;
		public int quantity;
		public long ticks;
		public string balanceId;
		public long price;
		public string deviceId;
		public string extraData;

		public ItemTransaction() {
		}

		public string ToDataString() {
			var a = new string[] {
				this.txId,
				this.itemId,
				this.quantity.ToString(),
				this.ticks.ToString(),
				this.balanceId,
				this.price.ToString(),
				this.deviceId,
			};
			var result = string.Join(";", a);
			// extraData is written last and may itself contain ';'. FromDataString rejoins every
			// field after the seventh.
			if (!string.IsNullOrEmpty(this.extraData)) {
				result = result + ";" + this.extraData;
			}
			return result;
		}

		public static ItemTransaction FromDataString(string dataString) {
			if (string.IsNullOrEmpty(dataString)) {
				return null;
			}
			var result = new ItemTransaction();
			var a = dataString.Split(new char[]{';'});
			// Records with fewer than seven fields are skipped and return null. A non-numeric
			// quantity, ticks or price throws instead.
			if (a.Length < 7) {
				return null;
			}
			result.txId = a[0];
			result.itemId = a[1];
			result.quantity = int.Parse(a[2]);
			result.ticks = long.Parse(a[3]);
			result.balanceId = a[4];
			result.price = long.Parse(a[5]);
			result.deviceId = a[6];
			if (a.Length > 7) {
				result.extraData = string.Join(";", a.Skip(7).ToArray());
			} else {
				result.extraData = null;
			}
			return result;
		}

		public static string NewTransactionId() {
			return System.Guid.NewGuid().ToString("N");
		}
	}

	private static byte[] msZipBuffer = new byte[0x10000];

	Dictionary<string, IPlayerDataEntry> mData = new Dictionary<string, IPlayerDataEntry>();
	Dictionary<string, PlayerBalance> mBalances = new Dictionary<string, PlayerBalance>();
	Dictionary<string, PlayerStatistic> mStatistics = new Dictionary<string, PlayerStatistic>();
	Dictionary<string, string> mExtraData = new Dictionary<string, string>();

	List<PlayerValue> mValues = new List<PlayerValue>();

	IDeviceManager mDeviceManager;
	ILocalSaveProvider mLocalSaveProvider;
	string mDeviceId;
	ReactiveProperty<string> mDataId;
	long mDataTimestamp;
	ReactiveProperty<ItemTransaction[]> mItemTransactions = new ReactiveProperty<ItemTransaction[]>(new ItemTransaction[0]);

	HashSet<string> mResetDevices;

	/// <summary>
	/// Gets all transactions.
	/// </summary>
	/// <value>All transactions.</value>
	public ItemTransaction[] allTransactions {
		get {
			return mItemTransactions.Value;
		}
	}

	/// <summary>
	/// Gets the device identifier.
	/// </summary>
	/// <value>The identifier of the device.</value>
	public string deviceId {
		get {
			return mDeviceId;
		}
	}

	/// <summary>
	/// Gets the data identifier.
	/// </summary>
	/// <value>The data identifier.</value>
	public string dataId {
		get {
			return mDataId.Value;
		}
	}

	/// <summary>
	/// Gets an observable that produces the current data id and subsequent changes.
	/// </summary>
	/// <value>The data identifier as observable.</value>
	public IObservable<string> dataIdAsObservable {
		get {
			return mDataId;
		}
	}

	/// <summary>
	/// Gets the data timestamp.
	/// </summary>
	/// <value>The data timestamp, in ticks as given by the device manager.</value>
	public long dataTimestamp {
		get {
			return mDataTimestamp;
		}
	}

	public PlayerDataContainer(IDeviceManager deviceManager, ILocalSaveProvider localSaveProvider) {
		mDeviceManager = deviceManager;
		mDeviceId = deviceManager.GetDeviceId();
		mLocalSaveProvider = localSaveProvider;
		mDataId = new ReactiveProperty<string>(mDeviceId);
		mDataTimestamp = deviceManager.GetTicks();
	}

	public IDeviceManager deviceManager {
		get {
			return mDeviceManager;
		}
	}

	/// <summary>
	/// Keys are joined with ',' in the save stream, so a comma inside a key would split the stream
	/// wrongly.
	/// </summary>
	void AddEntry(IPlayerDataEntry entry) {
		// we're using comma as a separator for our keys list, so make sure we're not using it in any of the key names
		if (entry.key.Contains(",")) {
			throw new Exception("Illegal data entry key: " + entry.key);
		}
		if (mData.ContainsKey(entry.key)) {
			throw new Exception("Data entry key already exists: " + entry.key);
		}
		mData.Add(entry.key, entry);
	}

	void SetTransactions(IEnumerable<ItemTransaction> transactions) {

		// Combine any groups of txIds and keep the latest one of each group

		var validatedTransactions = transactions

			.GroupBy(tx => tx.txId)
			.SelectMany(grouping => grouping

				// ignore transactions for a device that was marked as reset
				.Where(tx => mResetDevices == null || !mResetDevices.Contains(tx.deviceId))

				.OrderByDescending(tx => tx.ticks)
				.Take(1) // take the last one that was updated, to determine whether the txId was removed remotely
				)

			.ToList();

		var txItemsToCreate = new List<ItemTransaction>();

		// create "reset transactions" if needed, meaning an itemId has a detrimental remote txId count, e.g. remote -2, local 0
		// (reset transaction = tx with inverted remote itemcount, e.g. if remote tx count is -2, reset tx = +2

		foreach (var itemTxGroup in validatedTransactions.GroupBy(tx => tx.itemId)) {

			var txSum = itemTxGroup
				.Sum(tx => tx.quantity);

			var resetTxCount = 0;

			// Example: a net count of 3 gives a reset of -2, which brings the item back to one
			// unlock. A net count of -2 gives +2, which brings it to zero.
			if (txSum > 1) {
				// sum should only be zero or one, since locks are singular transactions (excluding mulitiplayer)
				resetTxCount = 1 - txSum;
			} else if (txSum < 0) {
				resetTxCount = -txSum;
			}
				
			if (resetTxCount != 0) {

				// find a tx to base this on (get latest)
				var lastTx = itemTxGroup
					.OrderByDescending(tx => tx.ticks)
					.First();

				// we need a balance id to do the reset
				if (!string.IsNullOrEmpty(lastTx.balanceId)) {

					txItemsToCreate.Add(new ItemTransaction(){
						txId = ItemTransaction.NewTransactionId(),
						itemId = lastTx.itemId,
						quantity = resetTxCount,
						ticks = deviceManager.GetTicks(),
						balanceId = lastTx.balanceId,
						price = lastTx.price,
						deviceId = mDeviceId
					});

				}
			}
		}

		// debit balances for the reset transactions
		foreach (var balanceTxGroup in txItemsToCreate.GroupBy(tx => tx.balanceId)) {

			PlayerBalance balanceEntry;
			if (!string.IsNullOrEmpty(balanceTxGroup.Key) && mBalances.TryGetValue(balanceTxGroup.Key, out balanceEntry)) {

				// A negative quantity gives a negative total, and debiting a negative amount is
				// expected to raise the balance. This matches the refund of surplus unlocks made
				// just above.
				var netTotal = balanceTxGroup.Sum(tx => tx.quantity * tx.price);

				balanceEntry.DebitAmount(netTotal);

			}

		}

		// The reset transactions must join this list before the refund pass, so that refunds see
		// corrected counts. The balances have already been debited for them.
		var allTransactions = validatedTransactions
			.Concat(txItemsToCreate)
			.ToList();

		// start refunding transactions sold for currency, until remote balances are non-negative, if needed

		var unlockTransactions = new List<ItemTransaction>();

		var txWithPrice = allTransactions
			.Where(tx => tx.price > 0);

		foreach (var balanceTxGroup in txWithPrice.GroupBy(tx => tx.balanceId)) {

			PlayerBalance balanceEntry;
			if (!string.IsNullOrEmpty(balanceTxGroup.Key) && mBalances.TryGetValue(balanceTxGroup.Key, out balanceEntry)) {

				var balanceSum = balanceEntry.TotalValue;

				// simulate reimbursment of currency
				var reimbursedSum = 0L;
				// Items are visited newest-purchase first, so the most recent unlocks are refunded
				// before older ones. Refunding stops as soon as balance plus refunds reaches zero.
				foreach (var group in balanceTxGroup
						.GroupBy(t => t.itemId)
						.Select(g => g.OrderBy(t => t.ticks))
						.OrderByDescending(g => g.Last().ticks)
					) {

					// A balance that is already non-negative refunds nothing. Example: balance -30
					// with newest item priced 50 gives a refund of 50, the sum becomes 20 and the
					// loop stops.
					if (balanceSum + reimbursedSum >= 0) {
						break;
					}

					// get count
					var count = group.Sum(t => t.quantity);
					// Items whose net count is zero or less are not held, so there is nothing to
					// refund.
					if (count <= 0) {
						continue;
					}
						
					var lastTx = group.Last();

					reimbursedSum += (count * lastTx.price);
					unlockTransactions.Add(new ItemTransaction(){
						txId = ItemTransaction.NewTransactionId(),
						itemId = lastTx.itemId,
						quantity = -count,
						ticks = deviceManager.GetTicks(),
						balanceId = lastTx.balanceId,
						price = lastTx.price,
						deviceId = mDeviceId
					});

				}

				if (reimbursedSum > 0) {
					balanceEntry.CreditAmount(reimbursedSum);
				}

			}

		}
			
		var datastreamTransactions = validatedTransactions
			.Concat(txItemsToCreate)
			.Concat(unlockTransactions);

		// The stored array is kept ordered by ticks. Replacing the whole value notifies
		// GetItemUnlocked subscribers.
		mItemTransactions.Value = datastreamTransactions

			.OrderBy(tx => tx.ticks)
			.ToArray();
	}


	#region Accessors

	/// <summary>
	/// Determines whether a particular item has been unlocked.
	/// </summary>
	/// <returns><c>true</c> if an item with given item ID is unlocked; otherwise, <c>false</c>.</returns>
	/// <param name="itemId">Item identifier.</param>
	public bool IsItemUnlocked(string itemId) {

		if (string.IsNullOrEmpty(itemId)) {
			return false;
		}

		// Item ids are stored lower-case by UnlockItem, so lookups are lower-cased too. An item
		// counts as unlocked only while the sum of its quantities is positive.
		itemId = itemId.ToLower();

		var total = 0;

		var transactions = this.mItemTransactions.Value;
		for (var i = 0; i < transactions.Length; i++) {
			var tx = transactions[i];
			if (tx.itemId == itemId) {
				total += tx.quantity;
			}
		}

		return total > 0;
	}

	/// <summary>
	/// Gets an observable for checking whether a particular item has been unlocked.
	/// </summary>
	/// <returns>An observable that emits <c>true</c> if an item with given item ID is unlocked; otherwise, <c>false</c>.</returns>
	/// <param name="itemId">Item identifier.</param>
	public IObservable<bool> GetItemUnlocked(string itemId) {

		if (string.IsNullOrEmpty(itemId)) {
			return Observable.Return(false);
		}

		itemId = itemId.ToLower();

		return this.mItemTransactions
			.Select(items => items
				.Where(tx => tx.itemId == itemId)
				.Sum(tx => tx.quantity) > 0)
			.DistinctUntilChanged();
	}

	/// <summary>
	/// Attempts to unlock 1 of a given item, and debits from balance if amount is greater than zero.
	/// Returns whether or not the item can be unlocked.
	/// </summary>
	/// <returns><c>true</c>, if unlock item was given, <c>false</c> otherwise.</returns>
	/// <param name="itemId">Item identifier.</param>
	/// <param name="balance">Balance to debit.</param>
	/// <param name="amount">Amount.</param>
	public bool UnlockItem(string itemId, PlayerBalance balance, long amount = 0L, string extraData = null) {

		// we're using comma as a separator for our keys list, so make sure we're not using it in any of the key names
		// using semicolon as a separator for transaction entries so also make sure there are not used in item ids
		if (itemId.Contains(",") || itemId.Contains(";")) {
			return false;
		}
		
		var balanceKey = string.Empty;
		if (balance != null) {
			balanceKey = balance.keyName;
		}

		if (this.IsItemUnlocked(itemId)) {
			// if item is already unlocked, just return success
			return true;
		}

		// Unlocking is refused only when a balance is given and it cannot cover a positive amount.
		// With no balance, the item unlocks free.
		if (balance != null && amount > 0L && balance.TotalValue < amount) {
			// trying to unlock an item that we don't have the balance for, just return false
			return false;
		}

		var itemTx = new ItemTransaction(){
			txId = ItemTransaction.NewTransactionId(),
			itemId = itemId.ToLower(),
			ticks = this.deviceManager.GetTicks(),
			quantity = 1,
			balanceId = balanceKey,
			price = amount,
			extraData = extraData,
			deviceId = mDeviceId
		};

		if (balance != null) {
			balance.DebitAmount(amount);
		}

		this.mItemTransactions.Value = this.mItemTransactions.Value
			.Concat(new ItemTransaction[]{itemTx})
			.ToArray();

		return true;
	}

	/// <summary>
	/// Attempts to unlock 1 of a given item, and debits from balance if amount is greater than zero.
	/// Returns whether or not the item can be unlocked.
	/// </summary>
	/// <returns><c>true</c>, if unlock item was given, <c>false</c> otherwise.</returns>
	/// <param name="itemId">Item identifier.</param>
	/// <param name="instanceId">An instance of an object, to tie the transaction to</param>
	/// <param name="balance">Balance to debit.</param>
	/// <param name="amount">Amount.</param>
	public bool UnlockItem(string itemId, string instanceId, PlayerBalance balance, long amount = 0L, string extraData = null) {
		if (!string.IsNullOrEmpty(instanceId)) {
			// The ':' suffix makes each instance a separate item id with its own unlock count.
			itemId = itemId + ":" + instanceId;
		}
		return this.UnlockItem(itemId, balance, amount, extraData);
	}

	/// <summary>
	/// Registers a column value to the container.
	/// </summary>
	public void AddBalance(PlayerBalance balance) {
		this.AddEntry(balance);
		this.mBalances.Add(balance.keyName, balance);
	}

	/// <summary>
	/// Registers a column value to the container.
	/// </summary>
	public void AddStatistic(PlayerStatistic stat) {
		this.AddEntry(stat);
		this.mStatistics.Add(stat.keyName, stat);
	}

	/// <summary>
	/// Registers a column value to the container.
	/// </summary>
	public void AddValue(PlayerValue value) {
		this.AddEntry(value);
		this.mValues.Add(value);
	}

	public PlayerBalance FindBalanceObject(string key) {
		if (string.IsNullOrEmpty(key)) {
			return null;
		}

		key = key.ToLower();

		PlayerBalance balance;
		if (!mBalances.TryGetValue(key, out balance)) {
			return null;
		}

		return balance;
	}

	public IObservable<long> GetBalance(string key) {

		if (string.IsNullOrEmpty(key)) {
			return Observable.Empty<long>();
		}

		key = key.ToLower();

		PlayerBalance balance;
		if (!mBalances.TryGetValue(key, out balance)) {
			Debug.LogError("[PlayerDataContainer] Unknown balance key: " + key);
			return Observable.Empty<long>();
		}

		return balance.Total;
	}

	/// <summary>
	/// Loads from a save buffer containing data for column streams.
	/// </summary>
	public bool LoadFromBinary(byte[] buffer) {

		try {

			if (buffer == null) {
				return false;
			}

			var zipContents = CLZF2.Decompress(buffer);
			if (zipContents == null) {
				return false;
			}
				
			var dataId = null as string;
			var dataTs = 0L;

			var dataString = Encoding.UTF8.GetString(zipContents);
			var splits = dataString.Split(new char[]{','});

			// The stream is a flat list of alternating key and value. A trailing key with no value
			// is ignored. Each pair is parsed on its own, so one bad pair is logged and skipped
			// while the rest still load.
			for (var i = 0; i + 1 < splits.Length; i = i + 2) {
				try {

					var key = splits[i];
					var value = splits[i+1];

					IPlayerDataEntry entry;
					if (mData.TryGetValue(key, out entry)) {
						// decode base64 string
						var dataEntryString = Encoding.UTF8.GetString(Convert.FromBase64String(value));
						entry.UpdateFromDataString(dataEntryString);
						if (mResetDevices != null) {
							entry.ApplyReset(mResetDevices);
						}

					} else if (key == "rst") {
						// reset flags are marked with comma seperated device ids
						var devices = Encoding.UTF8.GetString(Convert.FromBase64String(value));
						var deviceIds = devices.Split(new char[]{','});
						for (var j = 0; j < deviceIds.Length; j++) {
							if (mResetDevices == null) {
								mResetDevices = new HashSet<string>();
							}
							mResetDevices.Add(deviceIds[j]);
						}

						// mark as changed if needed
						if (!string.IsNullOrEmpty(dataId) && dataTs > mDataTimestamp) {
							if (mDataId.Value != dataId) {
								mResetDevices.Add(mDataId.Value);
							}
							mDataId.Value = dataId;
							mDataTimestamp = dataTs;
						}

						ApplyResetDevices();

					} else if (key == "id") {
						// get data id, referring to the unique ID for the source device, or player
						dataId = value;

					} else if (key == "ts") {
						// get timestamp, referring to the ticks at which save has performed
						long.TryParse(value, out dataTs);

						// since reset flags are declared before data ids and timestamps, we can check for
						// data ids included in reset flag here - this also means that the originating
						// device id need not be included as a reset flag
						if (mResetDevices != null && mResetDevices.Count > 0 &&
							!string.IsNullOrEmpty(dataId) && dataTs < mDataTimestamp) {
							mResetDevices.Add(dataId);
						}

					} else if (key == "txi") {

						// the results of the transaction extraction, to be processed
						var deviceTransactionsEncoded = Encoding.UTF8.GetString(Convert.FromBase64String(value));
						// Loaded transactions are merged with the ones already held, not
						// substituted for them, so that SetTransactions can resolve duplicates
						// between devices.
						var decodedTransactions = new List<ItemTransaction>(this.mItemTransactions.Value);
						var deviceTransactionStrings = deviceTransactionsEncoded.Split(new char[]{','});
						foreach (var deviceTxString in deviceTransactionStrings) {
							var decodedTx = ItemTransaction.FromDataString(deviceTxString);
							if (decodedTx != null) {
								decodedTransactions.Add(decodedTx);
							}
						}

						SetTransactions(decodedTransactions);

					} else {
						// cache extra data
						this.mExtraData[key] = value;

					}


				} catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			}

			// check for changes again after all values are loaded, because
			// relevant values may be loaded after reset id flag is declared
			ApplyResetDevices();

			// After a load the older data id wins, unless it has been reset. The earliest origin
			// therefore becomes the shared identity across merged copies.
			if (!string.IsNullOrEmpty(dataId) && dataTs < mDataTimestamp) {
				if (mResetDevices == null || !mResetDevices.Contains(dataId)) {
					mDataId.Value = dataId;
					mDataTimestamp = dataTs;
				}
			}

		} catch (Exception ex) {

			Debug.LogException(ex);
			return false;
		}

		return true;
	}

	public bool LoadFromLocalStorage() {

		var savedData = mLocalSaveProvider.ReadData();
		if (string.IsNullOrEmpty(savedData)) {
			// no data to load
			return false;
		}

		try {

			// decode from base64
			var buffer = Convert.FromBase64String(savedData);
			return LoadFromBinary(buffer);

		} catch (Exception ex) {
			Debug.LogException(ex);
		}

		return false;
	}

	public byte[] SaveToBinary() {

		byte[] buffer = null;

		try {

			var dataSegments = new List<string>();
			// The order here matters to the loader: "id" and "ts" come before "rst", so the reset
			// checks can see the data id and timestamp.
			dataSegments.Add("id");
			dataSegments.Add(mDataId.Value);
			dataSegments.Add("ts");
			dataSegments.Add(mDataTimestamp.ToString());

			if (mResetDevices != null && mResetDevices.Count > 0) {
				dataSegments.Add("rst");
				dataSegments.Add(Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join(",", mResetDevices.ToArray()))));
			}

			foreach (var pair in this.mData) {
				var dataEntryString = pair.Value.ToDataString();
				// Entries that serialise to null or empty are left out. On load they keep whatever
				// value they already hold.
				if (!string.IsNullOrEmpty(dataEntryString)) {
					dataSegments.Add(pair.Key);
					dataSegments.Add(Convert.ToBase64String(Encoding.UTF8.GetBytes(dataEntryString)));
				}
			}

			// store all transactions as one item

			dataSegments.Add("txi");
			var transactions = string.Join(",", this.mItemTransactions.Value
				.Select(tx => tx.ToDataString())
				.ToArray());
			dataSegments.Add(Convert.ToBase64String(Encoding.UTF8.GetBytes(transactions)));

			// write other type data
			foreach (KeyValuePair<string, string> pair in this.mExtraData) {
				dataSegments.Add(pair.Key);
				// Extra values are already encoded as read, so they are written back without
				// base64 wrapping.
				dataSegments.Add(pair.Value);
			}

			var saveData = string.Join(",", dataSegments.ToArray());

			if (!string.IsNullOrEmpty(saveData)) {

				var buffer8 = Encoding.UTF8.GetBytes(saveData);

				var compressedBuffer = CLZF2.Compress(buffer8);
				if (compressedBuffer != null) {
					buffer = compressedBuffer;
				} else {
					// If compression returns null, the raw UTF-8 bytes are stored. LoadFromBinary
					// still passes any buffer through CLZF2.Decompress.
					buffer = buffer8;
				}
			}

		} catch (Exception ex) {
			Debug.LogException(ex);
		}

		return buffer;
	}

	/// <summary>
	/// Save to local storage and get cloud values back.
	/// CloudSave values will be filled in with the correct values required for it to sync with the cloud.
	/// </summary>
	public CloudSave SaveToLocalStorage() {

		var cloudSaveData = new CloudSave();
		try {

			var buffer = SaveToBinary();

			var encodedData = string.Empty;

			// An empty buffer writes an empty string to local storage. LoadFromLocalStorage treats
			// that as no data and returns false.
			if (buffer != null && buffer.Length > 0) {
				encodedData = Convert.ToBase64String(buffer);
				cloudSaveData.SetData(buffer, encodedData);
			}

			// write encoded data to local storage
			mLocalSaveProvider.WriteData(encodedData);

		} catch (Exception ex) {
			Debug.LogException(ex);
		}

		return cloudSaveData;
	}

	/// <summary>
	/// Load and overwrite the data in this container from local storage.
	/// Saves this container back to local storage, which may alter the data id timestamp.
	/// Returns the data required to sync this container (dataId and an object to JSONify) for the cloud.
	/// </summary>
	/// <returns></returns>
	public CloudSave SyncWithLocalStorage() {
		
		// The load result is ignored. Saving runs even when nothing was loaded, and this writes
		// the current in-memory state.
		LoadFromLocalStorage();
		return SaveToLocalStorage();
	}

	void ApplyResetDevices() {

		if (mResetDevices == null || mResetDevices.Count == 0) {
			return;
		}

		foreach (KeyValuePair<string, IPlayerDataEntry> pair in mData) {
			var entry = pair.Value;
			entry.ApplyReset(mResetDevices);
		}

		// remove transactions as well
		var txChanged = false;
		foreach (var transaction in this.mItemTransactions.Value) {
			if (!string.IsNullOrEmpty(transaction.deviceId) && mResetDevices.Contains(transaction.deviceId)) {
				txChanged = true;
				break;
			}
		}
		if (txChanged) {
			this.mItemTransactions.Value = this.mItemTransactions.Value
				.Where(tx => !mResetDevices.Contains(tx.deviceId))
				.ToArray();
		}

		// If this device itself was reset, it takes a new device id, so that its fresh
		// transactions are not filtered out as reset.
		if (mResetDevices.Contains(mDeviceId)) {
			mDeviceId = deviceManager.ForceDeviceChange();
		}

		// Must run after the device change so the data id adopts the new device id. The timestamp
		// restarts at the current ticks.
		if (mResetDevices.Contains(mDataId.Value)) {
			mDataId.Value = mDeviceId;
			mDataTimestamp = deviceManager.GetTicks();
		}
	}

	/// <summary>
	/// Removes all data entry values and entry overrides.
	/// </summary>
	public void Reset() {

		if (mResetDevices == null) {
			mResetDevices = new HashSet<string>();
		}

		foreach (KeyValuePair<string, IPlayerDataEntry> pair in mData) {
			var entry = pair.Value;
			entry.ForceReset(mResetDevices);
		}

		// Every device that contributed transactions is flagged as reset. When other copies are
		// merged later, their records from those devices are dropped.
		foreach (var transaction in this.mItemTransactions.Value) {
			if (!string.IsNullOrEmpty(transaction.deviceId)) {
				mResetDevices.Add(transaction.deviceId);
			}
		}
		this.mItemTransactions.Value = new ItemTransaction[0];

		// A new device id keeps post-reset transactions apart from the reset ones.
		mDeviceId = deviceManager.ForceDeviceChange();

		mDataId.Value = mDeviceId;
		mDataTimestamp = deviceManager.GetTicks();
	}

	#endregion //Accessors
}
