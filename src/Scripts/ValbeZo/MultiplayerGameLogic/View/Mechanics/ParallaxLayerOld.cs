/*
 * Keeps a 3×3 grid of ParallaxNode tiles around the camera so a repeating background never runs
 * out. Init stores the camera and builds the grid. Each physics step, FixedUpdate checks which
 * edge-neighbour tile the camera has entered and moves the opposite row or column across to the
 * leading edge. If the camera still ends up outside the center tile, the whole grid is laid out
 * again around it. _nodes is indexed [row, column], with row 0 at the top and column 0 at the
 * left.
 */
using UnityEngine;

namespace ValbeZo
{
    class ParallaxLayerOld : MonoBehaviour
    {
        const int       _nodesMatrixSize = 3;
        [SerializeField] private ParallaxNode _nodePrefab;

        private Rect _nodeSizeRect;
        /// <summary>
        /// After GenerateNodes, slot [1,1] holds the tile that contains the camera.
        /// </summary>
        private ParallaxNode[,] _nodes = new ParallaxNode[_nodesMatrixSize, _nodesMatrixSize];

        private Transform _cameraTransform;
        [SerializeField]
        private float _speed = 1.0f;

        void FixedUpdate()
        {
            // Init must run before the first physics step, because this reads the camera transform
            // and the filled grid.
            Vector3 cameraPosition = _cameraTransform.position;

            // The camera is in the middle-left tile, so the right column wraps to the left and
            // that tile becomes the new center.
            if (_nodes[1, 0].rectangleSize.Contains(cameraPosition)) 
            {
                MoveThirdColumnLeft();
            }

            // The camera is in the middle-right tile, so the left column wraps to the right.
            if (_nodes[1, 2].rectangleSize.Contains(cameraPosition))
            {
                MoveFirstColumnRight();
            }

            // The camera is in the bottom-middle tile, so the top row wraps to the bottom.
            if (_nodes[2, 1].rectangleSize.Contains(cameraPosition))
            {
                MoveTopColumnDown();
            }

            // The camera is in the top-middle tile, so the bottom row wraps to the top.
            if (_nodes[0, 1].rectangleSize.Contains(cameraPosition))
            {
                MoveBottomColumnUp();
            }

            // This is the fallback after the single shifts, for a diagonal move into a corner tile
            // or a jump of several tiles. Every tile is placed again around the camera.
            if (!_nodes[1, 1].rectangleSize.Contains(cameraPosition))
            {
                UpdateNodes();
            }
        }

        public void Init(Transform cameraTransform)
        {
            _cameraTransform = cameraTransform;
            GenerateNodes();
        }

        private void GenerateNodes()
        {
            Vector3 position = _cameraTransform.position;

            position.z = 0;
            _nodeSizeRect = _nodePrefab.GetComponent<ParallaxNode>().rectangleSize;
            // A rect's position is its lower-left corner. Moving half a tile left and down gives
            // the center tile's origin; one more width left and one height up gives the top-left
            // tile's origin.
            position.x -= _nodeSizeRect.size.x / 2;
            position.y -= _nodeSizeRect.size.y / 2;
            position.x -= _nodeSizeRect.size.x;
            position.y += _nodeSizeRect.size.y;

            Vector3 startPosition = position;
            // The outer loop walks columns left to right and the inner loop walks rows downward
            // from the top, filling _nodes[row, column].
            for (int x = 0; x < _nodesMatrixSize; ++x)
            {
                startPosition.y = position.y;
                for (int y = 0; y < _nodesMatrixSize; ++y)
                {
                    var go = Instantiate(_nodePrefab.gameObject, startPosition, Quaternion.identity).GetComponent<ParallaxNode>();
                    go.transform.parent = transform;
                    // This syncs the tile's rect with its new position so the Contains checks in
                    // FixedUpdate see it there.
                    go.UpdateRectPosition();

                    startPosition.y -= _nodeSizeRect.size.y;
                    _nodes[y, x] = go.GetComponent<ParallaxNode>();
                }
                startPosition.x += _nodeSizeRect.size.x;
            }
        }

        /// <summary>
        /// Uses the same layout as GenerateNodes but reuses the existing tiles in their current
        /// grid slots instead of creating new ones.
        /// </summary>
        private void UpdateNodes()
        {
            Vector3 position = _cameraTransform.position;

            position.z = 0;
            position.x -= _nodeSizeRect.size.x / 2;
            position.y -= _nodeSizeRect.size.y / 2;
            position.x -= _nodeSizeRect.size.x;
            position.y += _nodeSizeRect.size.y;

            Vector3 startPosition = position;
            for (int x = 0; x < _nodesMatrixSize; ++x)
            {
                startPosition.y = position.y;
                for (int y = 0; y < _nodesMatrixSize; ++y)
                {
                    ParallaxNode go = _nodes[y, x];
                    go.transform.position = startPosition;
                    go.UpdateRectPosition();

                    startPosition.y -= _nodeSizeRect.size.y;
                }
                startPosition.x += _nodeSizeRect.size.x;
            }
        }

        /// <summary>
        /// The left column is cached, and columns 1 and 2 slide into slots 0 and 1. The cached
        /// tiles are then placed one tile width right of the old column 2, which is still in slot
        /// 2, and become the new column 2.
        /// </summary>
        private void MoveFirstColumnRight()
        {
            ParallaxNode[] temp = new ParallaxNode[_nodesMatrixSize];
            for (int i = 0; i < _nodesMatrixSize; ++i)
            {
                temp[i] = _nodes[i, 0];
            }

            for (int x = 0; x < _nodesMatrixSize - 1; ++x)
            {
                for (int y = 0; y < _nodesMatrixSize; ++y)
                {
                    _nodes[y, x] = _nodes[y, x + 1];
                }
            }

            for (int i = 0; i < _nodesMatrixSize; ++i)
            {
                Vector3 position = _nodes[i, _nodesMatrixSize - 1].transform.position;
                position.x += _nodes[i, _nodesMatrixSize - 1].rectangleSize.size.x;

                temp[i].transform.position = position;
                temp[i].UpdateRectPosition();

                _nodes[i, _nodesMatrixSize - 1] = temp[i];
            }
        }

        /// <summary>
        /// This mirrors MoveFirstColumnRight. Columns are copied from the right end first so no
        /// slot is overwritten before it is copied, and the cached right column lands one tile
        /// width left of the old column 0.
        /// </summary>
        private void MoveThirdColumnLeft()
        {
            ParallaxNode[] temp = new ParallaxNode[_nodesMatrixSize];
            for (int i = 0; i < _nodesMatrixSize; ++i)
            {
                temp[i] = _nodes[i, _nodesMatrixSize - 1];
            }

            for (int x = _nodesMatrixSize - 2; x >= 0; --x)
            {
                for (int y = 0; y < _nodesMatrixSize; ++y)
                {
                    _nodes[y, x + 1] = _nodes[y, x];
                }
            }

            for (int i = 0; i < _nodesMatrixSize; ++i)
            {
                Vector3 position = _nodes[i, 0].transform.position;
                position.x -= _nodes[i, 0].rectangleSize.size.x;

                temp[i].transform.position = position;
                temp[i].UpdateRectPosition();

                _nodes[i, 0] = temp[i];
            }
        }

        /// <summary>
        /// The top row is cached and rows 1 and 2 move up into slots 0 and 1. The cached tiles are
        /// placed one tile height below the old row 2, which is still in slot 2.
        /// </summary>
        private void MoveTopColumnDown()
        {
            ParallaxNode[] temp = new ParallaxNode[_nodesMatrixSize];
            for (int i = 0; i < _nodesMatrixSize; ++i)
            {
                temp[i] = _nodes[0, i];
            }

            //move top row to bottom
            for (int x = 0; x < _nodesMatrixSize - 1; ++x)
            {
                for (int y = 0; y < _nodesMatrixSize; ++y)
                {
                    _nodes[x, y] = _nodes[x + 1, y];
                }
            }

            for (int i = 0; i < _nodesMatrixSize; ++i)
            {
                Vector3 position = _nodes[_nodesMatrixSize - 1, i].transform.position;
                position.y -= _nodes[_nodesMatrixSize - 1, i].rectangleSize.size.y;

                temp[i].transform.position = position;
                temp[i].UpdateRectPosition();

                _nodes[_nodesMatrixSize - 1, i] = temp[i];
            }
        }

        /// <summary>
        /// Rows are copied from the bottom end first so none is overwritten before it moves. The
        /// cached bottom row goes one tile height above the old row 0.
        /// </summary>
        private void MoveBottomColumnUp()
        {
            ParallaxNode[] temp = new ParallaxNode[_nodesMatrixSize];
            for (int i = 0; i < _nodesMatrixSize; ++i)
            {
                temp[i] = _nodes[_nodesMatrixSize - 1, i];
            }

            for (int x = _nodesMatrixSize - 1; x > 0; --x)
            {
                for (int y = 0; y < _nodesMatrixSize; ++y)
                {
                    _nodes[x, y] = _nodes[x - 1, y];
                }
            }

            for (int i = 0; i < _nodesMatrixSize; ++i)
            {
                Vector3 position = _nodes[0, i].transform.position;
                position.y += _nodes[0, i].rectangleSize.size.y;

                temp[i].transform.position = position;
                temp[i].UpdateRectPosition();

                _nodes[0, i] = temp[i];
            }
        }
    }
}
