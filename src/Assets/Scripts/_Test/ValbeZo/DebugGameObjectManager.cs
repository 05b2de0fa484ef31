/*
 * Keeps a registry of debug circles keyed by id, each holding a position and radius, and can show
 * each circle as an instance of a sphere prefab. Updating a known id moves and rescales its entry.
 * An unknown id is added and gets a sphere at once only while display is on. Showing builds
 * spheres for all entries and hiding destroys them but keeps the data, while RemoveDebugGameObject
 * and ClearAll also drop the entries.
 */
using UnityEngine;
using System.Collections.Generic;
using Belvatix.Global;

namespace ValbeZo{
	class DebugGameObjectManager : SpScriptGlob<DebugGameObjectManager>
	{
		// ====== FIELDS - PROTECTED, PUBLIC, PRIVATE
		private 	Dictionary<int, DebugGameObjectInfo> 	_objects = new Dictionary<int, DebugGameObjectInfo>();
		[SerializeField]	private 	GameObject 				_spherePrefab;
		private 	bool 									_isShowDebugobjects;

		// ====== PUBLIC METHODS
		public 		void 	ShowDebugObjects()
		{
			_isShowDebugobjects = true;

			foreach(DebugGameObjectInfo info in _objects.Values)
			{
				info.CreateObject(_spherePrefab);
			}
		}

		public 		void 	HideDebugObjects()
		{
			_isShowDebugobjects = false;

			foreach(DebugGameObjectInfo info in _objects.Values)
			{
				info.DestroyObject();
			}
		}

		public 		void 	UpdateDebugGameObjects(DebugGameObjectInfo[] objectsInfo)
		{
			for(int i = 0; i < objectsInfo.Length; i++) 
			{
				DebugGameObjectInfo info = objectsInfo[i];
				UpdateDebugGameObject(info);
			}
		}

		public 		void 	UpdateDebugGameObject(int id, Vector2 pos, float radius)
		{		
			DebugGameObjectInfo objInfo = new DebugGameObjectInfo(id, pos, radius);
			UpdateDebugGameObject(objInfo);
		}

		public 		void 	UpdateDebugGameObject(DebugGameObjectInfo objectInfo)
		{		
			if(_objects.ContainsKey(objectInfo.id))
			{
				// For a known id, only the position and radius are copied; the incoming info
				// object is discarded.
				_objects[objectInfo.id].UpdateGameObjectInfo(objectInfo.pos, objectInfo.radius);
			}
			else
			{
				_objects.Add(objectInfo.id, objectInfo);

				if( _isShowDebugobjects )
				    objectInfo.CreateObject( _spherePrefab );
			}
		}

		public 		void 	RemoveDebugGameObject(int id)
		{
			if(_objects.ContainsKey(id))
			{
				_objects[id].DestroyObject();
				_objects.Remove(id);
			}
		}

		public 		void 	ClearAll()
		{
			foreach(DebugGameObjectInfo info in _objects.Values)
			{
				info.DestroyObject();
			}

			_objects.Clear();
		}

		public class DebugGameObjectInfo
		{
			// ====== FIELDS
			private		GameObject 	_obj;
			private 	Vector3 	_pos;

			public 		int 		id {get; private set;}
			public 		Vector3		pos {get{return _pos;}}
			public 		float 		radius {get; private set;}

			// ====== CONSTRUCTORS
			public DebugGameObjectInfo(int id, Vector2 pos, float radius)
			{
				this.id = id;
				// Every debug object is placed at z = 2, whatever the input.
				this._pos = new Vector3(pos.x, pos.y, 2);
				this.radius = radius;
			}

			// ====== PUBLIC METHODS
			
			public		void 	UpdateGameObjectInfo(Vector2 pos, float radius)
			{
				this._pos = new Vector3(pos.x, pos.y, 2);
				this.radius = radius;

				if(_obj != null)
				{
					_obj.transform.position = _pos;
					// Scale is radius / 50 on x and y, with z flattened to 0, so a radius of 25
					// gives 0.5.
					_obj.transform.localScale = new Vector3(this.radius / 50f, this.radius / 50f, 0);
				}
			}

			public 		void 	CreateObject(GameObject prefab)
			{
				// The null check means repeated ShowDebugObjects calls leave one sphere per entry.
				if(_obj == null)
				{
					_obj = MonoBehaviour.Instantiate(prefab, _pos, Quaternion.identity);
					_obj.transform.localScale = new Vector3(radius / 50f, radius / 50f, 0);
				}
			}

			public 		void 	DestroyObject()
			{
				MonoBehaviour.Destroy(_obj);
				// Clearing the reference lets a later CreateObject build a fresh sphere.
				_obj = null;
			}

		}
	}
}
