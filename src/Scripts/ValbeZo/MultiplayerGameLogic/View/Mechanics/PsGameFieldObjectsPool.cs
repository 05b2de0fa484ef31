/*
 * Recycles game field objects per FieldObjectType, with one stack, prefab and parent transform for
 * each type. Init builds and prefills each pool. GetGameFieldObject pops or instantiates an object
 * and activates it. ReleaseGameFieldObject parks the object, deactivates it and pushes it back.
 * GetFieldObjectType maps an ownerId and shipType pair to the type to request.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeZo
{
    [System.Serializable]
    class PsGameFieldObjectsPool
    {
        [SerializeField]
        private PoolObjectSettings[] _poolObjectsSettings;

        /// <summary>
        /// Init fills this map, and Get and Release look types up here, so a type missing from the
        /// settings throws KeyNotFoundException.
        /// </summary>
        private Dictionary<FieldObjectType, PoolObjectSettings> _poolsDictionary = new Dictionary<FieldObjectType, PoolObjectSettings>();

        public PsGameFieldObjectsPool() { }

        [System.Serializable]
        class PoolObjectSettings
        {
            [SerializeField]
            private FieldObjectType _type;
            [SerializeField]
            private PsGameFieldObjectBase _prefab;
            [SerializeField]
            private int _count = 100;
            private Stack<PsGameFieldObjectBase> _objects = new Stack<PsGameFieldObjectBase>();

            public PoolObjectSettings() { }

            public FieldObjectType type { get { return _type; } }
            public PsGameFieldObjectBase prefab { get { return _prefab; } }
            public int count { get { return _count; } }
            public Stack<PsGameFieldObjectBase> objects { get { return _objects; } }
            public Transform parent { get; set; }
        }

        public void Init(Transform objectsParent)
        {
            for (int i = 0; i < _poolObjectsSettings.Length; ++i)
            {
                var s = _poolObjectsSettings[i];

                // Each type gets its own empty GameObject under objectsParent, named after the
                // type, to hold its objects. A type listed twice in the settings makes
                // Dictionary.Add throw.
                s.parent = new GameObject(s.type.ToString()).transform;
                s.parent.SetParent(objectsParent);
                _poolsDictionary.Add(s.type, s);

                // The pool is prefilled by forcing new instances and releasing them, so each stack
                // starts with count inactive objects, 100 by default.
                for (int j = 0; j < s.count; ++j)
                {
                    var obj = GetGameFieldObject(s.type, false);
                    ReleaseGameFieldObject(obj);
                }
            }
        }

        public PsGameFieldObjectBase GetGameFieldObject(FieldObjectType t, bool isNeedTryToGetFromPool = true)
        {
            PsGameFieldObjectBase result;
            var poolSettings = _poolsDictionary[t];

            // Passing false for isNeedTryToGetFromPool always instantiates a new object, which
            // Init relies on to grow the stack.
            if (poolSettings.objects.Count > 0 && isNeedTryToGetFromPool)
            {
                result = poolSettings.objects.Pop();
            }
            else
            {
                var go = Object.Instantiate<GameObject>(poolSettings.prefab.gameObject);
                result = go.GetComponent<PsGameFieldObjectBase>();
                result.type = t;
                result.cachedTransform.SetParent(poolSettings.parent, true);
                // New instances are parked far off the field at -10000, -10000, the same spot used
                // for released objects.
                result.cachedTransform.position = new Vector3(-10000, -10000);
            }

            // Both the GameObject and the object's own SetActive state are switched on; Release
            // switches both off.
            result.gameObject.SetActive(true);
            result.SetActive(true);
            return result;
        }

        public void ReleaseGameFieldObject(PsGameFieldObjectBase obj)
        {
            var poolSettings = _poolsDictionary[obj.type];
            poolSettings.objects.Push(obj);

            obj.cachedTransform.position = new Vector3(-10000, -10000);
            obj.transform.SetParent(poolSettings.parent , true);
            obj.SetActive(false);
            obj.gameObject.SetActive(false);
        }

        public FieldObjectType GetFieldObjectType(int ownerId, int shipType)
        {
            // The checks run in order, so an ownerId of -2 wins over shipType: ownerId -2 with
            // shipType -3 gives PsThorn. Any pair that matches nothing gives PsPlayer.
            FieldObjectType type = FieldObjectType.PsPlayer;
            if (ownerId == -1 && shipType == -1)
            {
                type = FieldObjectType.PsBlob;
            }
            else if (ownerId == -2)
            {
                type = FieldObjectType.PsThorn;
            }
            else if (shipType == -3)
            {
                type = FieldObjectType.PsRocket;
            }
            else if (shipType == -4)
            {
                type = FieldObjectType.PsSlowRocket;
            }

            return type;
        }
    }
}
