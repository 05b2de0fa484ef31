/*
 * Holds one game-zone update: blob and plankton changes, each split into added, removed and
 * modified lists, plus client-side view, tick and player data. Each list has its own count
 * property, which the merge methods adjust by hand alongside the list. BlendFromState reconciles
 * the lists with the current zone contents. PrepareToBlendWithOtherInfo indexes the lists by id,
 * and after that BlendWithInfo folds later infos into this one. TryResolveAddRemoveConflicts
 * cancels ids that appear as both added and removed, and Reset empties everything so the object
 * can be reused.
 */
using Belvatix;
using Belvatix.Debug;
using System.Collections.Generic;
using UnityEngine;

namespace ValbeZo
{
	/// <summary>
	/// Structure, that can store received data about the game zone change
	/// </summary>
	class PsUpdateGameZoneInfo
	{
		#region Blob and Plankton public properties

		/// <summary>
		/// The count is stored apart from the list, so callers must keep it in step with the list
		/// when filling it; TryResolveAddRemoveConflicts uses the counts, not List.Count, as loop
		/// bounds.
		/// </summary>
		public List<BlobInfo> blobsAdded { get { return _blobsAdded; } }
		public int blobsAddedCount { get; set; }

		public List<BlobInfo> blobsRemoved { get { return _blobsRemoved; } }
		public int blobsRemovedCount { get; set; }

		public List<BlobInfo> blobsModified { get { return _blobsModified; } }
		public int blobsModifiedCount { get; set; }

		public List<PlanktonInfo> planktonAdded { get { return _planktonAdded; } }
		public int planktonAddedCount { get; set; }

		public List<PlanktonInfo> planktonRemoved { get { return _planktonRemoved; } }
		public int planktonRemovedCount { get; set; }

		public List<PlanktonInfo> planktonModified { get { return _planktonModified; } }
		public int planktonModifiedCount { get; set; }

		#endregion

		#region Lists of blobs and plankton
		/// <summary>
		/// These backing lists are created once and only cleared, so references handed out by the
		/// public getters stay valid across Reset.
		/// </summary>
		private List<BlobInfo> _blobsAdded = new List<BlobInfo>();
		private List<BlobInfo> _blobsRemoved = new List<BlobInfo>();
		private List<BlobInfo> _blobsModified = new List<BlobInfo>();

		private List<PlanktonInfo> _planktonAdded = new List<PlanktonInfo>();
		private List<PlanktonInfo> _planktonRemoved = new List<PlanktonInfo>();
		private List<PlanktonInfo> _planktonModified = new List<PlanktonInfo>();
		#endregion

		#region Dictionaries to store info by IDs and keys

		/// <summary>
		/// Id-keyed indexes over the lists, filled by PrepareToBlendWithOtherInfo and
		/// TryResolveAddRemoveConflicts so BlendWithInfo can find an earlier entry for an id
		/// without scanning a list.
		/// </summary>
		private SpDictionary<int, BlobInfo> _blobsAddedDict = new SpDictionary<int, BlobInfo>();
		private SpDictionary<int, BlobInfo> _blobsModifiedDict = new SpDictionary<int, BlobInfo>();
		private SpDictionary<int, BlobInfo> _blobsRemovedDict = new SpDictionary<int, BlobInfo>();

		private SpDictionary<int, PlanktonInfo> _planktonAddedDict = new SpDictionary<int, PlanktonInfo>();
		private SpDictionary<int, PlanktonInfo> _planktonModifiedDict = new SpDictionary<int, PlanktonInfo>();
		private SpDictionary<int, PlanktonInfo> _planktonRemovedDict = new SpDictionary<int, PlanktonInfo>();
		/// <summary>
		/// Scratch buffer reused by TryResolveAddRemoveConflicts to collect conflicting ids before
		/// removing them, so its lists are not changed while being iterated.
		/// </summary>
		private List<int> _tempIds = new List<int>();
		#endregion

		#region Data for client player updates
		private List<CommonPlayerInfo> _coopTeamPlayerInfos = new List<CommonPlayerInfo>();
		/// <summary>
		/// A single instance that is reused; Reset marks it as empty by setting its id to -1 rather
		/// than replacing it.
		/// </summary>
		private CommonPlayerInfo _topPlayerInfo = new CommonPlayerInfo();

		#endregion

		#region these properties are for client ONLY
		public List<CommonPlayerInfo> coopTeamPlayerInfos { get { return _coopTeamPlayerInfos; } }
		public int coopTeamPlayerInfosCount { get; set; }
		public CommonPlayerInfo topPlayerInfo { get { return _topPlayerInfo; } }


		/// <summary>
		/// View origin and scale are plain values that Reset leaves untouched, as are tickNumber
		/// and isNeedBlend.
		/// </summary>
		public float viewOriginX { get; set; }
		public float viewOriginY { get; set; }
		public float viewScale { get; set; }

		public int tickNumber { get; set; }

		public bool isNeedBlend { get; set; }
		#endregion

		/// <summary>
		/// Set only by PrepareToBlendWithOtherInfo; BlendWithInfo asserts it because it relies on
		/// the dictionaries built there.
		/// </summary>
		private bool _isPreparedForBlendWithOtherInfos;

		/// <summary>
		/// Sets all lists to their default (e.g. empty) states
		/// </summary>
		public void Reset()
		{
			// Each list is cleared together with its count so the two agree again at zero.
			_blobsAdded.Clear();
			blobsAddedCount = 0;

			_blobsRemoved.Clear();
			blobsRemovedCount = 0;

			_blobsModified.Clear();
			blobsModifiedCount = 0;

			_planktonAdded.Clear();
			planktonAddedCount = 0;

			_planktonRemoved.Clear();
			planktonRemovedCount = 0;

			_planktonModified.Clear();
			planktonModifiedCount = 0;

			_coopTeamPlayerInfos.Clear();
			coopTeamPlayerInfosCount = 0;

			// -1 is the empty marker for the top player; the player object itself is kept.
			_topPlayerInfo.id = -1;

			_blobsAddedDict.Clear();
			_blobsModifiedDict.Clear();
			_blobsRemovedDict.Clear();
			_planktonAddedDict.Clear();
			_planktonModifiedDict.Clear();
			_planktonRemovedDict.Clear();
			_tempIds.Clear();
		}

		/// <summary>
		/// Метод корректирует UpdateInfo в соответствии с фактическим состоянием GameZone на 
		/// момент смешивания
		/// </summary>
		public void BlendFromState (
			Dictionary<int, PsBlob> curBlobs, 
			List<int> curBlobIds, 
			Dictionary<int, PsPlankton> curPlankton)
		{
			// update blobs
			List<BlobInfo> blobsTmp = new List<BlobInfo>();
			
			// Phase one: an added blob whose id is already in the zone is treated as a
			// modification. Example: state ids {1,2,3} and added {2,5} leave added {5} and move 2
			// into modified.
			for (int i = 0; i < _blobsAdded.Count; i++) // added
			{
				BlobInfo blobInfo = _blobsAdded[i];
				bool blobExists = curBlobIds.Contains(blobInfo.id);

				// because the added blob already exists it is immediately removed from added and placed into modificied
				if (blobExists)
				{
					blobsTmp.Add(blobInfo);
				}
			}

			// Entries are moved in a second pass because removing from _blobsAdded inside the scan
			// above would skip elements.
			for (int i = 0; i < blobsTmp.Count; i++)
			{
				BlobInfo blobInfo = blobsTmp[i];

				_blobsAdded.Remove(blobInfo);
				blobsAddedCount--;

				_blobsModified.Add(blobInfo);
				blobsModifiedCount++;
			}

			blobsTmp.Clear();

			// Phase two: a removal for an id that is no longer in the zone has nothing to remove,
			// so it is dropped. With the state above, removed {4,7} becomes empty.
			for (int i = 0; i < _blobsRemoved.Count; i++) // removed
			{
				if (!curBlobIds.Contains(_blobsRemoved[i].id))
				{
					blobsTmp.Add(_blobsRemoved[i]);
				}
			}

			for (int i = 0; i < blobsTmp.Count; i++)
			{
				_blobsRemoved.Remove(blobsTmp[i]);
				blobsRemovedCount--;
			}




			//  получаем все id блобов из состояния, которых нет в added и modified. Такую ситуацию нужно исправлять.
			List<int> addIds = new List<int>();
			// Phase three: every id the update will keep, from added plus modified.
			for (int i = 0; i < _blobsAdded.Count; i++)
			{
				addIds.Add(_blobsAdded[i].id);
			}

			for (int i = 0; i < _blobsModified.Count; i++)
			{
				addIds.Add(_blobsModified[i].id);
			}

			// Starts from all state ids and strikes out the kept ones; continuing the example,
			// kept {5,2} leaves missing {1,3}.
			List<int> missingIds = new List<int>(curBlobIds);
			for (int i = 0; i < curBlobIds.Count; i++)
			{ 
				int id = curBlobIds[i];
				if (addIds.Contains(id))
				{
					missingIds.Remove(id);
				}
			}

			// Each zone blob that the update neither adds nor modifies gets a fresh removal entry,
			// so ids 1 and 3 in the example end up in removed.
			for (int i = 0; i < missingIds.Count; i++)
			{
				BlobInfo blobInfo = new BlobInfo();
				blobInfo.id = missingIds[i];
				// Setting ownerId also raises isOwnerIdChanged on the new entry; no other field is
				// assigned.
				blobInfo.ownerId = -1;
				_blobsRemoved.Add(blobInfo);
				blobsRemovedCount++;
			}





			// update plankton

			List<PlanktonInfo> planktonTmp = new List<PlanktonInfo>();

			// Plankton goes through the same three phases as blobs, keyed by uniqueKey and checked
			// against the curPlankton keys.
			for (int i = 0; i < _planktonAdded.Count; i++) // added
			{
				bool planktonExists = curPlankton.ContainsKey(_planktonAdded[i].uniqueKey);

				if (planktonExists)
				{
					planktonTmp.Add(_planktonAdded[i]);
				}
			}

			for (int i = 0; i < planktonTmp.Count; i++)
			{
				_planktonAdded.Remove(planktonTmp[i]);
				planktonAddedCount--;

				_planktonModified.Add(planktonTmp[i]);
				planktonModifiedCount++;
			}

			planktonTmp.Clear();

			for (int i = 0; i < _planktonRemoved.Count; i++) // removed
			{
				if (!curPlankton.ContainsKey(_planktonRemoved[i].uniqueKey))
				{
					planktonTmp.Add(_planktonRemoved[i]);
				}
			}

			for (int i = 0; i < planktonTmp.Count; i++)
			{
				_planktonRemoved.Remove(planktonTmp[i]);
				planktonRemovedCount--;
			}


			// взять идентификаторы планктонных частиц и сравнить с идентификаторами в added и modified


			List<int> pIds = new List<int>(curPlankton.Keys);

			// The scratch list is reused to hold added plus modified plankton, whose keys are then
			// removed from the state key list.
			planktonTmp.Clear();
			planktonTmp.AddRange(_planktonAdded);
			planktonTmp.AddRange(_planktonModified);

			for (int i = 0; i < planktonTmp.Count; i++)
			{ 
				if (curPlankton.ContainsKey (planktonTmp[i].uniqueKey))
				{
					pIds.Remove(planktonTmp[i].uniqueKey);
				}
			}

			// Remaining state keys become removal entries carrying only uniqueKey, which sets
			// initPosX and initPosY; mass, colorId and newPos keep their defaults.
			for (int i = 0; i < pIds.Count; i++)
			{
				PlanktonInfo planktonInfo = new PlanktonInfo();
				planktonInfo.uniqueKey = pIds[i];
				_planktonRemoved.Add(planktonInfo);
				planktonRemovedCount++;
			}
		}


		/// <summary>
		/// Replaces all six dictionaries with new instances built from the full current lists, then
		/// sets the flag that BlendWithInfo asserts, so it must run before any BlendWithInfo call.
		/// </summary>
		public void PrepareToBlendWithOtherInfo() {
			_blobsAddedDict = new SpDictionary<int, BlobInfo>();
			_blobsModifiedDict = new SpDictionary<int, BlobInfo>();
			_blobsRemovedDict = new SpDictionary<int, BlobInfo>();

			for (int i = 0; i < _blobsAdded.Count; i++) {
				BlobInfo blobInfo = _blobsAdded[i];
				_blobsAddedDict.Add(blobInfo.id, blobInfo);
			}

			for (int i = 0; i < _blobsRemoved.Count; i++) {
				BlobInfo blobInfo = _blobsRemoved[i];
				_blobsRemovedDict.Add(blobInfo.id, blobInfo);
			}

			for (int i = 0; i < _blobsModified.Count; i++) {
				BlobInfo blobInfo = _blobsModified[i];
				_blobsModifiedDict.Add(blobInfo.id, blobInfo);
			}

			_planktonAddedDict = new SpDictionary<int, PlanktonInfo>();
			_planktonModifiedDict = new SpDictionary<int, PlanktonInfo>();
			_planktonRemovedDict = new SpDictionary<int, PlanktonInfo>();

			for (int i = 0; i < _planktonAdded.Count; i++) {
				PlanktonInfo planktonInfo = _planktonAdded[i];
				_planktonAddedDict.Add(planktonInfo.uniqueKey, planktonInfo);
			}
			for (int i = 0; i < _planktonModified.Count; i++) {
				PlanktonInfo planktonInfo = _planktonModified[i];
				_planktonModifiedDict.Add(planktonInfo.uniqueKey, planktonInfo);
			}
			for (int i = 0; i < _planktonRemoved.Count; i++) {
				PlanktonInfo planktonInfo = _planktonRemoved[i];
				_planktonRemovedDict.Add(planktonInfo.uniqueKey, planktonInfo);
			}

			// The flag is never cleared here or in Reset, so once set it stays set for the
			// object's lifetime.
			_isPreparedForBlendWithOtherInfos = true;
		}

		/// <summary>
		/// Rebuilds the added and removed blob indexes from the first blobsAddedCount and
		/// blobsRemovedCount entries, then drops every id found in both from both lists. Example:
		/// added {3,8} and removed {8} become added {3} and removed {}.
		/// </summary>
		public void TryResolveAddRemoveConflicts () {
			_blobsAddedDict.Clear();
			for (int i = 0; i < blobsAddedCount; i++) {
				_blobsAddedDict.Add(_blobsAdded[i].id, blobsAdded[i]);
			}
			_blobsRemovedDict.Clear();
			for (int i = 0; i < blobsRemovedCount; i++) {
				_blobsRemovedDict.Add(_blobsRemoved[i].id, _blobsRemoved[i]);
			}
			_tempIds.Clear();
			// Conflicting ids are gathered first and removed afterwards, so the lists are not
			// changed while being scanned.
			for (int i = 0; i < blobsAddedCount; i++) {
				int id = _blobsAdded[i].id;
				if (_blobsRemovedDict.ContainsKey(id)) {
					_tempIds.Add(id);
				}
			}
			for (int i = 0; i < _tempIds.Count; i++) {
				// List.Remove matches by reference, so the dictionary lookup yields the exact
				// instance stored in the list.
				_blobsAdded.Remove(_blobsAddedDict[_tempIds[i]]);
				blobsAddedCount--;
				_blobsRemoved.Remove(_blobsRemovedDict[_tempIds[i]]);
				blobsRemovedCount--;
			}

			// The plankton pass repeats the blob logic, with uniqueKey as the id and the same
			// scratch buffer.
			_planktonAddedDict.Clear();
			for (int i = 0; i < planktonAddedCount; i++) {
				_planktonAddedDict.Add(_planktonAdded[i].uniqueKey, planktonAdded[i]);
			}
			_planktonRemovedDict.Clear();
			for (int i = 0; i < planktonRemovedCount; i++) {
				_planktonRemovedDict.Add(_planktonRemoved[i].uniqueKey, _planktonRemoved[i]);
			}
			_tempIds.Clear();
			for (int i = 0; i < planktonAddedCount; i++) {
				int key = _planktonAdded[i].uniqueKey;
				if (_planktonRemovedDict.ContainsKey(key)) {
					_tempIds.Add(key);
				}
			}
			for (int i = 0; i < _tempIds.Count; i++) {
				_planktonAdded.Remove(_planktonAddedDict[_tempIds[i]]);
				planktonAddedCount--;
				_planktonRemoved.Remove(_planktonRemovedDict[_tempIds[i]]);
				planktonRemovedCount--;
			}
		}

		
		/// <summary>
		/// сливание информации о состоянии с другим объектом информации о состоянии.
		/// таким образом состояние будет формироваться, возможно полностью из разных пакетов с того момента,
		/// как у этого объекта PsUpdateGameInfo начнут быть получены изменения состояния GameZone
		/// </summary>
		public void BlendWithInfo(PsUpdateGameZoneInfo other)
		{
			SpDebug.Assert(_isPreparedForBlendWithOtherInfos, "info was not prepared for blending with other infos");

			// Added entries from other are appended and indexed; unlike the modified branch below,
			// an id that is already present is not merged.
			for (int i = 0; i < other.blobsAddedCount; i++)
			{
				BlobInfo blobInfo = other.blobsAdded[i];
				_blobsAdded.Add(blobInfo);
				_blobsAddedDict.Add(blobInfo.id, blobInfo);
				blobsAddedCount++;
			}

			// A later modification replaces any earlier one for the same id: the old instance
			// leaves the list and the count stays the same, while a new id raises the count.
			for (int i = 0; i < other.blobsModifiedCount; i++)
			{
				BlobInfo blobInfo = other.blobsModified[i];
				if (_blobsModifiedDict.ContainsKey(blobInfo.id))
				{
					_blobsModified.Remove(_blobsModifiedDict[blobInfo.id]);
				}
				else
				{
					blobsModifiedCount++;
				}
				// Indexer assignment keeps the dictionary pointing at the newest instance, so a
				// third update for the same id removes the right object.
				_blobsModifiedDict[blobInfo.id] = blobInfo;
				_blobsModified.Add(blobInfo);
			}

			// A removal in other erases the id from this info's added and modified lists and
			// indexes, with their counts lowered; the removal entry itself is not appended here.
			for (int i = 0; i < other.blobsRemovedCount; i++)
			{
				BlobInfo blobInfo = other.blobsRemoved[i];
				if (_blobsAddedDict.ContainsKey(blobInfo.id))
				{
					_blobsAdded.Remove(_blobsAddedDict[blobInfo.id]);
					_blobsAddedDict.Remove(blobInfo.id);
					blobsAddedCount--;
				}
				if (_blobsModifiedDict.ContainsKey(blobInfo.id))
				{
					_blobsModified.Remove(_blobsModifiedDict[blobInfo.id]);
					_blobsModifiedDict.Remove(blobInfo.id);
					blobsModifiedCount--;
				}
			}



			// Plankton entries merge by uniqueKey with the same add, replace and erase rules as
			// blobs.
			for (int i = 0; i < other.planktonAddedCount; i++)
			{
				PlanktonInfo planktonInfo = other.planktonAdded[i];
				_planktonAdded.Add(planktonInfo);
				_planktonAddedDict.Add(planktonInfo.uniqueKey, planktonInfo);
				planktonAddedCount++;
			}

			for (int i = 0; i < other.planktonModifiedCount; i++)
			{
				PlanktonInfo planktonInfo = other.planktonModified[i];
				if (_planktonModifiedDict.ContainsKey(planktonInfo.uniqueKey))
				{
					_planktonModified.Remove(_planktonModifiedDict[planktonInfo.uniqueKey]);
				}
				else
				{
					planktonModifiedCount++;
				}
				_planktonModifiedDict[planktonInfo.uniqueKey] = planktonInfo;
				_planktonModified.Add(planktonInfo);
			}

			for (int i = 0; i < other.planktonRemovedCount; i++)
			{
				PlanktonInfo planktonInfo = other.planktonRemoved[i];
				if (_planktonAddedDict.ContainsKey(planktonInfo.uniqueKey))
				{
					_planktonAdded.Remove(_planktonAddedDict[planktonInfo.uniqueKey]);
					_planktonAddedDict.Remove(planktonInfo.uniqueKey);
					planktonAddedCount--;
				}
				if (_planktonModifiedDict.ContainsKey(planktonInfo.uniqueKey))
				{
					_planktonModified.Remove(_planktonModifiedDict[planktonInfo.uniqueKey]);
					_planktonModifiedDict.Remove(planktonInfo.uniqueKey);
					planktonModifiedCount--;
				}
			}
		}

		/// <summary>
		/// Per-blob change record. Every setter raises a matching changed flag, even when the new
		/// value equals the old one, except coopTeamColor.
		/// </summary>
		public class BlobInfo
		{
			public int id {
				get { return _id; }
				set { _id = value; }
			}
			public int ownerId {
				get { return _ownerId; }
				set {
					_ownerId = value;
					isOwnerIdChanged = true;
				}
			}
			public bool isOwnerIdChanged { get; private set; }

			public int colorId {
				get { return _colorId; }
				set {
					_colorId = value;
					isColorIdChanged = true;
				} }
			public bool isColorIdChanged { get; private set; }

			public int shipType {
				get { return _shipType; }
				set {
					_shipType = value;
					isShipTypeChanged = true;
				}
			}
			public bool isShipTypeChanged { get; private set; }

			public int mass {
				get { return _mass; }
				set {
					_mass = value;
					isMassChanged = true;
				}
			}
			public bool isMassChanged { get; private set; }

			public Vector2 positionDelta {
				get { return _positionDelta; }
				set {
					_positionDelta = value;
					isPositionChanged = true;
				}
			}
			public bool isPositionChanged { get; private set; }

			public float radius {
				get { return _radius; }
				set {
					_radius = value;
					isRadiusChanged = true;
				}
			}
			public bool isRadiusChanged { get; private set; }

			public float angle {
				get { return _angle; }
				set {
					_angle = value;
					isAngleChanged = true;
				}
			}
			public bool isAngleChanged { get; private set; }

			public bool isInvisible {
				get { return _isInvisible; }
				set {
					_isInvisible = value;
					isInvisibleChanged = true;
				}
			}
			public bool isInvisibleChanged { get; private set; }

			public bool isMagnetActive {
				get { return _isMagnetActive; }
				set {
					_isMagnetActive = value;
					isMagnetActiveChanged = true;
				}
			}
			public bool isMagnetActiveChanged { get; private set; }

			public float magnetRadius {
				get { return _magnetRadius; }
				set {
					_magnetRadius = value;
					isMagnetRadiusChanged = true;
				}
			}
			public bool isMagnetRadiusChanged { get; private set; }

			public bool isImmortal {
				get { return _isImmortal; }
				set {
					_isImmortal = value;
					isImmortalChanged = true;
				}
			}
			public bool isImmortalChanged { get; private set; }

			public float electricFieldRadius {
				get { return _electricFieldRadius; }
				set {
					_electricFieldRadius = value;
					isElectricFieldRadiusChanged = true;
				}
			}
			public bool isElectricFieldRadiusChanged { get; private set; }

			public bool isUnderElectricShock
			{
				get { return _isUnderElectricShock; }
				set
				{
					_isUnderElectricShock = value;
					isUnderElectricShockChanged = true;
				}
			}
			public bool isUnderElectricShockChanged { get; private set; }

			public bool isUnderSlowDebuff
			{
				get { return _isUnderSlowDebuff; }
				set
				{
					_isUnderSlowDebuff = value;
					isUnderSlowDebuffChanged = true;
				}
			}
			public bool isUnderSlowDebuffChanged { get; private set; }

			public int flashingCoopColor {
				get { return _flashingCoopColor; }
				set {
					_flashingCoopColor = value;
					isFlashingCoopChanged = true;
				}
			}
			public bool isFlashingCoopChanged { get; private set; }

			public int coopTeamColor {
				get { return _coopTeamColor; }
				set {
					// The flag is raised only on a real change, so assigning -2 to a fresh
					// instance leaves isCoopTeamColorChanged false.
					if (_coopTeamColor != value) {
						_coopTeamColor = value;
						isCoopTeamColorChanged = true;
					}
				}
			}
			public bool isCoopTeamColorChanged { get; private set; }

			private int _id;
			private int _ownerId;
			private int _colorId;
			private int _shipType;
			private int _mass;
			private Vector2 _positionDelta;
			private float _radius;
			private float _angle;
			private bool _isInvisible;
			private bool _isMagnetActive;
			private float _magnetRadius;
			private bool _isImmortal;
			private float _electricFieldRadius;
			private bool _isUnderElectricShock;
			private bool _isUnderSlowDebuff;
			private int _flashingCoopColor = -2; // use this value (uninitialized color id) for its transfer from/to client (to know nothing from achievments about coop state)
			private int _coopTeamColor = -2; // use this value (uninitialized color id) for its transfer from/to client (to know nothing from achievments about coop state)

			/// <summary>
			/// Clears only the changed flags; the field values stay, so later reads still return
			/// the last values written.
			/// </summary>
			public void Reset()
			{
				isOwnerIdChanged = false;
				isColorIdChanged = false;
				isShipTypeChanged = false;
				isMassChanged = false;
				isPositionChanged = false;
				isRadiusChanged = false;
				isAngleChanged = false;
				isInvisibleChanged = false;
				isMagnetActiveChanged = false;
				isMagnetRadiusChanged = false;
				isImmortalChanged = false;
				isElectricFieldRadiusChanged = false;
				isUnderElectricShockChanged = false;
				isUnderSlowDebuffChanged = false;
				isFlashingCoopChanged = false;
				isCoopTeamColorChanged = false;
			}

			/// <summary>
			/// Covers fields up to isImmortal only; the electric, slow, coop and flashing fields
			/// are not printed.
			/// </summary>
			public override string ToString() {
				return string.Format ("object: \n id - {0} \n ownerId - {1} \n colorId - {2} \n shipType - {3} \n mass - {4} \n posDelta - ({5:f5}, {6:f5}) \n radius - {7} \n angle - {8} \n isInvisible - {9} \n isMagnetActive - {10} \n magnetRadius - {11} \n isImmortal - {12}",
					id, ownerId, colorId, shipType, mass, positionDelta.x, positionDelta.y, radius, angle, isInvisible, isMagnetActive, magnetRadius, isImmortal);
			}
		}

		/// <summary>
		/// Plankton record whose identity comes from its initial integer position packed into one
		/// int.
		/// </summary>
		public class PlanktonInfo
		{
			public int initPosX { get; set; }
			public int initPosY { get; set; }
			public int uniqueKey
			{
				get
				{
					// Packs x and y into one number: initPosX 12 and initPosY 345 give 1200345.
					// Distinct positions get distinct keys only while 0 <= initPosY < 100000, and
					// the product overflows int once initPosX goes past 21474.
					return initPosX * 100000 + initPosY;
				}
				set
				{
					// Unpacks by remainder and then division: 1200345 % 100000 gives y 345, and
					// (1200345 - 345) / 100000 gives x 12.
					initPosY = value % 100000;
					initPosX = (value - initPosY) / 100000;
				}
			}
			public int mass { get; set; }
			public int colorId { get; set; }
			public Vector2 newPos { get; set; }
		}

		//ClientUpdate
		public class CommonPlayerInfo
		{
			/// <summary>
			/// Reset sets id to -1 on the top player instance to mark it as empty.
			/// </summary>
			public int id {
				get { return _id; }
				set { _id = value; }
			}

			public Vector2 playerCenterPos {
				get {
					return _playerCenterPos;
				}
			}

            /// <summary>
            /// Reading consumes the flag: the first read after MarkUpdated returns true and clears
            /// it, so a second read returns false until MarkUpdated is called again.
            /// </summary>
            public bool isUpdated {
                get {
                    bool temp = _isUpdated;
                    _isUpdated = false;
                    return temp;
                }
            }

            /// <summary>
            /// Writes the components of the stored Vector2 in place; no update flag is set, so
            /// callers pair this with MarkUpdated when needed.
            /// </summary>
            public void SetCenterPos(float posX, float posY) {
				_playerCenterPos.x = posX;
				_playerCenterPos.y = posY;
            }

            public void MarkUpdated() {
                _isUpdated = true;
            }

            private int _id;
            private Vector2 _playerCenterPos;
            private bool _isUpdated = false;
        }
	}
}
