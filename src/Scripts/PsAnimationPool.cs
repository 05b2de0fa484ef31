/*
 * Keeps a pool of inactive fish animation objects for each FishType, configured in the inspector.
 * Init must run first: it creates a parent object for each type under the given transform and
 * prewarms each pool with its count of new instances. GetFishAnimObj reuses a pooled object or
 * instantiates the prefab. ReleaseFishAnimObj parks the object back in its type's pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ValbeZo {

    internal class PsAnimationPool : MonoBehaviour {

        [SerializeField]
        private PoolFishSettings[] _poolFishSettings;

        private Dictionary<FishType, PoolFishSettings> _poolsDictionary = new Dictionary<FishType, PoolFishSettings>();

        #region init

        public void Init(Transform objectsParent)
        {
            for(int i = 0; i < _poolFishSettings.Length; i++)
            {
                PoolFishSettings poolSetting = _poolFishSettings[i];

                poolSetting.parent = new GameObject(poolSetting.type.ToString()).transform;
                poolSetting.parent.SetParent(objectsParent);

                // A type listed twice makes Add throw.
                _poolsDictionary.Add(poolSetting.type, poolSetting);

                for (int j = 0; j < poolSetting.count; j++)
                {
                    // Passing false forces a new instance, so the pool fills up instead of popping
                    // the object that was just pushed.
                    PsFishAnimation anim = GetFishAnimObj(poolSetting.type, false);
                    ReleaseFishAnimObj(anim);
                }
            }
        }

        #endregion

        public PsFishAnimation GetFishAnimObj(FishType t, bool isNeedTryToGetFromPool = true)
        {
            if (!_poolsDictionary.ContainsKey(t))
            {
                // The error is only logged, and the lookup below then throws KeyNotFoundException.
                Belvatix.Debug.SpDebug.LogError("Pool not contains fish with type - " + t);
            }

            PsFishAnimation anim;
            PoolFishSettings poolSettings = _poolsDictionary[t];

            if (poolSettings.objects.Count > 0 && isNeedTryToGetFromPool)
            {
                anim = poolSettings.objects.Pop();
            }
            else
            {
                GameObject animGO = Instantiate(poolSettings.prefab.gameObject);
                anim = animGO.GetComponent<PsFishAnimation>();
                anim.fishType = t;
            }

            anim.gameObject.SetActive(true);
            return anim;
        }

        public void ReleaseFishAnimObj(PsFishAnimation obj)
        {
            PoolFishSettings settings = _poolsDictionary[obj.fishType];
            settings.objects.Push(obj);

            // SetParent that keeps the world position changes the local scale to match the new
            // parent, so the old local scale is restored afterwards.
            Vector3 scale = obj.transform.localScale;

            // The object is moved far off-screen and deactivated until it is reused.
            obj.transform.position = new Vector3(-10000, -10000);
            obj.transform.SetParent(settings.parent, true);
            obj.transform.localScale = scale;
            obj.gameObject.SetActive(false);
        }

        #region Save Settings

        [System.Serializable]
        private class PoolFishSettings
        {
            [SerializeField]
            private FishType _type;

            [SerializeField]
            private PsFishAnimation _prefab;

            [SerializeField]
            private int _count = 20;

            private Stack<PsFishAnimation> _objects = new Stack<PsFishAnimation>();
            
            public FishType type { get { return _type; } }
            public PsFishAnimation prefab { get { return _prefab; } }
            public int count { get { return _count; } }
            public Stack<PsFishAnimation> objects { get { return _objects; } }

            public Transform parent { get; set; }
        }

        #endregion
    }

}
