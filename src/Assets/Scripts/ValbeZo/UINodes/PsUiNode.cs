/*
 * Groups a piece of UI so its renderers and nested nodes can be re-layered and shifted in sort
 * order as one block, spanning initOrder to maxOrder. Awake caches the transform, collects
 * renderers down to any nested node, records nested nodes as children, takes the highest renderer
 * order as maxOrder and calls Setup. Subclasses extend behaviour through the Do* hooks, and Escape
 * triggers DoPressBackBtn on every active node.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeZo
{
	internal class PsUiNode : MonoBehaviour
	{
		private int _initOrder = 0;
		/// <summary>
		/// Starts at 0, so renderers that have only negative orders still leave maxOrder at 0.
		/// </summary>
		private int _maxOrder = 0;
		private Transform _cachedTransform;

		private List<Renderer> _renderers = new List<Renderer> ();
		private List<PsUiNode> _childNodes = new List<PsUiNode> ();

		// По дефолту все мешы выставляются в слой Default
		private string _curLayerName = "Default";

		#region Properties

		public int initOrder
		{
			get { return _initOrder; }
		}

		public int maxOrder
		{
			get { return _maxOrder; }
		}

		public int orderRangeLength
		{
			get { return maxOrder - initOrder; }
		}

		public Transform cachedTransform
		{
			get { return _cachedTransform; }
		}

		#endregion // Properties

		#region MonoBehaviour Lifecycle

		private void Awake()
		{
			Init ();
			DoAwake ();
		}

		private void Start()
		{
			DoStart ();
		}

		private void Update()
		{
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				DoPressBackBtn ();
			}

			DoUpdate ();
		}

		private void OnDestroy()
		{
			DoOnDestroy ();
		}

		#endregion // MonoBehaviour Lifecycle

		#region PsUiNode

		/// <summary>
		/// A new child starts one above the current max. With maxOrder 5 it is shifted to begin at
		/// 6, and maxOrder then becomes the child's highest order.
		/// </summary>
		public void AddChild(PsUiNode node)
		{
			AddChild (node, _maxOrder + 1);
		}

		public void AddChild(GameObject obj)
		{
			AddChild (obj, _maxOrder + 1);
		}

		public void SetupSortingLayerName(string sortingLayerName)
		{
			_curLayerName = sortingLayerName;

			// местные ренгеры
			for (int i = 0; i < _renderers.Count; i++)
			{
				if (_renderers[i] != null)
				{
					_renderers[i].sortingLayerName = sortingLayerName;
				}
			}

			// рекурсия для детей
			for (int i = 0; i < _childNodes.Count; i++)
			{
				PsUiNode cNode = _childNodes[i];
				cNode.SetupSortingLayerName (sortingLayerName);
			}
		}

		public void SetupWithInitSortingOrder(int newInitOrder)
		{
			// Shifts the whole block by the difference and keeps relative orders. Init 0 and max 3
			// moved to 10 give a diff of 10 and a max of 13, and every renderer and child node is
			// raised by 10.
			int diff = newInitOrder - _initOrder;

			_initOrder = newInitOrder;
			_maxOrder += diff;

			// ренгеры самого экрана
			for (int i = 0; i < _renderers.Count; i++)
			{
				_renderers[i].sortingOrder += diff;
			}

			// рекурсия для детей
			for (int i = 0; i < _childNodes.Count; i++)
			{
				PsUiNode cNode = _childNodes[i];
				cNode.SetupWithInitSortingOrder (cNode.initOrder + diff);
			}
		}

		protected virtual void DoAwake()
		{
		}

		protected virtual void DoStart()
		{
		}

		protected virtual void DoUpdate()
		{
		}

		protected virtual void DoOnDestroy()
		{
		}

		protected virtual void Setup()
		{
		}

		protected virtual void DoPressBackBtn()
		{
		}

		#endregion // PsUiNode

		#region Private Methods

		private void AddChild(PsUiNode node, int initSortingOrder)
		{
			// Relies on the child's Awake having already run, since cachedTransform is null until
			// then.
			node.cachedTransform.parent = cachedTransform;
			_childNodes.Add (node);

			node.SetupSortingLayerName(_curLayerName);
			node.SetupWithInitSortingOrder(initSortingOrder);

			_maxOrder = node.maxOrder;
		}

		private void AddChild(GameObject obj, int initSortingOrder)
		{
			obj.transform.parent = cachedTransform;

			Renderer[] objRenderers = obj.GetComponentsInChildren<Renderer>();
			
			int nMaxOrder = _maxOrder;
			for (int i = 0; i < objRenderers.Length; i++)
			{
				objRenderers[i].sortingLayerName = _curLayerName;
				// The object's existing orders act as offsets: renderers at 0 and 2 added at 6 end
				// at 6 and 8, and maxOrder becomes 8. They join _renderers so that later shifts
				// move them too.
				objRenderers[i].sortingOrder += initSortingOrder;
				
				if( objRenderers[i].sortingOrder > nMaxOrder )
					nMaxOrder = objRenderers[i].sortingOrder;
			}
			
			_renderers.AddRange (objRenderers);
			_maxOrder = nMaxOrder;
		}

		private void Init()
		{
			_cachedTransform = transform;
			CollectRenderers (_cachedTransform);
			InitMaxSortingOrder ();
			Setup ();
		}

		private void CollectRenderers(Transform trans)
		{
			foreach (Transform t in trans)
			{
				// Renderers on a nested node's own object land here, because each node collects
				// only from its children and never from its own transform.
				_renderers.AddRange(t.GetComponents<Renderer> ());
				PsUiNode node = t.GetComponent(typeof(PsUiNode)) as PsUiNode;

				if(node == null)
				{
					CollectRenderers(t);
				}
				else
				{
					_childNodes.Add (node);
				}
			}
		}

		private void InitMaxSortingOrder()
		{
			for (int i = 0; i < _renderers.Count; i++)
			{
				int curOrder = _renderers[i].sortingOrder;

				if(curOrder > _maxOrder)
				{
					_maxOrder = curOrder;
				}
			}
		}

		#endregion // Private Methods
	}
}
