/*
 * Lets the mouse drag a 2D circle. Mouse down records the world point under the cursor and the
 * object's position, Update moves the object by the cursor's world offset while the button is
 * held, and mouse up ends the drag. When its trigger meets another object with this component, it
 * computes where the two circles cross using their collider radii, logs the result, and calls
 * movePoints.
 */
using UnityEngine;

namespace ValbeZo
{
public class VertexTransformTest : MonoBehaviour
{
	// ====== FIELDS - PROTECTED, PUBLIC, PRIVATE
	[SerializeField]
	private	MeshFilter	_meshFilter;
	[SerializeField]
	private	Camera		_camera;
	[SerializeField]
	private CircleCollider2D _circleCollider;

	private	Mesh		_mesh;
	private	bool		_mouseDown;
	private	Vector3[]	_newVertices;

	private	Vector3		_startMousePos	= Vector3.zero;
	private Vector3		_startTransformPos	= Vector3.zero;

	// ====== PROPERTIES 
	public	float	radius {get {return _circleCollider.radius;}}

	// ====== MONO METHODS
	void Start() 
	{
		// Reading MeshFilter.mesh gives this object its own mesh instance, so changes would not
		// reach the shared asset.
		_mesh	= _meshFilter.mesh;
		_newVertices = new Vector3[_mesh.vertices.Length];
	}

	void Update()
	{
		if(_mouseDown)
		{
			transform.position	= _startTransformPos + (_camera.ScreenToWorldPoint(Input.mousePosition) - _startMousePos);
		}
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		Debug.Log ("Collided Enter with " + other.gameObject.name);

		VertexTransformTest circleTest	= other.gameObject.GetComponent<VertexTransformTest>();
		if(circleTest != null)
		{
			Vector2 i1;
			Vector2 i2;
			// radius is the collider's own radius, so the transform's scale is not applied here.
			bool result	= GetCirclesIntersect(transform.position.x, transform.position.y, radius, circleTest.transform.position.x, circleTest.transform.position.y, circleTest.radius, out i1, out i2);
			Debug.Log(result + " " + i1 + " " + i2);

			movePoints(circleTest);
		}
	}

	void OnTriggerEnter(Collider other)
	{

	}
	
	void OnTriggerExit2D(Collider2D other)
	{
		Debug.Log ("Collided Exit with " + other.gameObject.name);
	}
	
	void OnMouseDown()
	{
		Debug.Log ("mouse down");
		_mouseDown		= true;
		_startMousePos		= _camera.ScreenToWorldPoint(Input.mousePosition);
		_startTransformPos	= transform.position;
	}

	void OnMouseMove()
	{
		Debug.Log ("move1");
	}
	
	void OnMouseUp()
	{
		_mouseDown	= false;
	}

	public void movePoints(VertexTransformTest test)
	{		
	}

	/// <summary>
	/// Solves AA·y² + BB·y + CC = 0 for the two y values, then takes x from a relation linear in y.
	/// For circles at (0,0) and (1,0), both with radius 1: A = -1, AA = -4, BB = 0, CC = 3 and W =
	/// 48. That gives P1 = (0.5, -0.866) and P2 = (0.5, 0.866).
	/// </summary>
	private bool GetCirclesIntersect(float X1, float Y1, float R1, float X2, float Y2, float R2, out Vector2 P1, out Vector2 P2)
	{
		float A = (R1 * R1 - R2 * R2) + (Y2 * Y2 - (X2 - X1) * (X2 - X1)) - (Y1 * Y1);
		float B = (X2 - X1);
		float C = (Y2 - Y1);

		float AA = -4f * B * B - 4f * C * C;
		float BB = 8f * B * B * Y2 + 4 * A * C;
		float CC = 4f * B * B * R2 * R2 - 4f * B * B * Y2 * Y2 - A * A;

		float X01 = 0f;
		float X02 = 0f;
		float Y01 = 0f;
		float Y02 = 0f;
		float X0 = 0f;
		float Y0 = 0f;

		float W = BB * BB - 4 * AA * CC;
		P1 = Vector2.zero;
		P2 = Vector2.zero;
		// AA is zero only when the centers coincide, so that case, like a negative W, goes to the
		// else branch.
		if(W >= 0  &&  AA > 0 || W >= 0  &&  AA < 0) {
			Y01 = (-BB + Mathf.Sqrt(W)) / (2 * AA);
			Y02 = (-BB - Mathf.Sqrt(W)) / (2 * AA);

			X01 = X1 + Mathf.Sqrt(R1 * R1 - (Y01 - Y1) * (Y01 - Y1));

			X02 = X1 - Mathf.Sqrt(R1 * R1 - (Y01 - Y1) * (Y01 - Y1));
			X0 = X2 + Mathf.Sqrt(R2 * R2 - (Y02 - Y2) * (Y02 - Y2));

			Y0 = X2 - Mathf.Sqrt(R2 * R2 - (Y02 - Y2) * (Y02 - Y2));

			P1.y = Y01;
			P2.y = Y02;
			// When the centers share x, B is 0, and the circle-1 offsets X01 and X02 are used
			// instead of dividing by 2B.
			P1.x = B != 0f ? X2 + (A - 2f * C * Y01) / (2f * B) : X01;
			P2.x = B != 0f ? X2 + (A - 2f * C * Y02) / (2f * B) : X02;
			return true;
		}
		else
		{
			// Identical circles return their leftmost and rightmost points; every other failure
			// returns false with both points at zero.
			if(X1 == X2 && Y1 == Y2 && R1 == R2) {
				P1.x = X1 - R1;
				P1.y = Y1;
				P2.x = X1 + R1;
				P2.y = Y1;
				return true;
			}
			return false;
		}
	}
}
}
