/*
 * Draws a red world-space grid over the battle camera's view. Start precomputes the line endpoints
 * in world units. OnPostRender, which Unity calls after the camera this component sits on has
 * rendered, projects each endpoint to viewport space and draws the pairs as GL line segments.
 */
using UnityEngine;

public class TestGrid : MonoBehaviour {

	private Vector3[] _horVertices;
	private Vector3[] _verVertices;
	private Material _mat;

	[SerializeField]
	private Camera _battleCamera;

	[SerializeField]
	private float _dist = 1000.0f; // Расстояние между линиями

	private float startX = -70f;
	private float startY = -70f;

	private float gridSizeX = 140.0f; // Размер сетки
	private float gridSizeY = 140.0f;

	Vector3 startVertex;
	Vector3 mousePos;

	#region MonoBehaviour functions
		void Start () {
			
			// The serialized spacing is divided by 100, so the default 1000 becomes 10 world units
			// between lines.
			_dist = _dist / 100;
			
			// Рисуем все горизонтальные линии
			_horVertices =  new Vector3[(int)(gridSizeY / _dist) * 2 + 2];
			// Each line takes two slots, start then end. With gridSizeY 140 and spacing 10 that is
			// 15 lines at y = -70, -60 … 70, held in an array of 30. Because i is an int, i/2 is
			// the line index.
			for (int i = 0; i <= (int)(gridSizeY / _dist) * 2 + 1; i += 2) {
				_horVertices[i] = new Vector3 (startX, startY + i/2 * _dist, 0.0f);
				_horVertices[i + 1] = new Vector3 (startX + gridSizeX, startY + i/2 * _dist, 0.0f);
			}
			// Рисуем все вертикальные линии
			_verVertices = new Vector3[(int)(gridSizeX / _dist) * 2 + 2];
			for (int i = 0; i <= (int)(gridSizeX / _dist) * 2 + 1; i += 2) {
				_verVertices[i] = new Vector3 (startX + i/2 * _dist, startY, 0.0f);
				_verVertices[i + 1] = new Vector3 (startX + i/2 * _dist, startY + gridSizeY, 0.0f);
			}
			_mat = new Material(Shader.Find("Particles/Additive"));
		}

		void OnPostRender() {
			GL.PushMatrix();
			_mat.SetPass(0);
			// LoadOrtho sets a 0..1 projection, which matches the viewport coordinates that
			// WorldToViewportPoint returns, so the lines follow _battleCamera.
			GL.LoadOrtho();
			GL.Begin(GL.LINES);
			GL.Color(Color.red);
			// Линии сетки
			for (int i = 0; i <= (int)(gridSizeY / _dist) * 2 + 1; i += 2) {
				Vector3 s = _battleCamera.WorldToViewportPoint(_horVertices[i]);
				Vector3 e = _battleCamera.WorldToViewportPoint(_horVertices[i + 1]);
				GL.Vertex(s);
				GL.Vertex(e);
			}
			for (int i = 0; i <= (int)(gridSizeX / _dist) * 2 + 1; i += 2) {
				Vector3 s = _battleCamera.WorldToViewportPoint(_verVertices[i]);
				Vector3 e = _battleCamera.WorldToViewportPoint(_verVertices[i + 1]);
				GL.Vertex(s);
				GL.Vertex(e);
			}
			GL.End();
			GL.PopMatrix();
		}

		void Update() {
			mousePos = Input.mousePosition;
			// Пример:
			// Ставим текущую точку
			if (Input.GetKeyDown (KeyCode.Space)) {
				startVertex = new Vector3 (mousePos.x / Screen.width, mousePos.y / Screen.height, 0);
			} 
		}
		#endregion

}
