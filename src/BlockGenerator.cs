/*
 * Builds ring segment blocks at run time. CreateBlock turns an arc given in turns into a
 * procedural mesh, spawns cones over the marked part and sets up the resulting Block. The mesh is
 * a thick band of outer radius r and width depth along x, sampled at about 50 steps per turn.
 * Submesh 0 holds solid faces, and submesh 1 collects the faces of the marked range or, for end
 * lines, alternating stripes. Awake stores the static instance that Block reads depth from.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlockGenerator : MonoBehaviour
{
	public static BlockGenerator instance;

	public GameObject blockPrefab;
	public GameObject conePrefab;
	public Material transparentMaterial;

	/// <summary>
	/// Width of the band along x. Block.MissingAnimation also shifts missed blocks left by this
	/// amount.
	/// </summary>
	public float depth = 3f;

	/// <summary>
	/// Outer radius. The inner surface sits 0.2 (thickness) closer to the axis.
	/// </summary>
	public float r = 5;

	private int id = 0;

	public void Awake()
	{
		instance = this;
	}
	void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

	/// <summary>
	/// All four float ranges are in turns. The red range is compared against step positions counted
	/// from step 0, not from start. Returns a Block already placed in the scene with its mesh,
	/// collider and kinematic Rigidbody.
	/// </summary>
	public Block CreateBlock(float start,float end, float redStart = 0, float redEnd = 0,bool endLine = false)
	{
		bool hasRed = false;
		// A red end lying within 0.02 turns below end is pulled back by 0.04 turns.
		if (redEnd > end - 0.02f)
		{
			redEnd -= 0.04f;
		}
		float multiplier = 50;
		// End lines sample at 53 steps per turn instead of 50.
		if(endLine)
		{
			multiplier += 3;
		}
		float thickness = 0.2f;
		// For example, an arc of 0.25 turns at 50 gives (int)12.5 + 1 = 13 segments and 14 vertex
		// rings.
		int n = (int)Mathf.Abs((end - start) * multiplier) + 1;

		float distance = Mathf.Abs(end - start);

		// Each of the n+1 rings has four vertices: outer at x = 0, outer at x = depth, inner at x
		// = 0 and inner at x = depth.
		Vector3[] newVertices = new Vector3[n * 4 + 4];
		List<int> transparentIndices = new List<int>();
		int lowRed = 0;
		int highRed = 0;
		// lowRed is the first step whose position i/multiplier is strictly greater than redStart,
		// or 0 if none is. For example, redStart 0.11 at 50 gives 6, since 0.12 > 0.11. highRed is
		// found the same way for redEnd.
		for (int i = 0; i < n; i++)
		{
			if(redStart < i * (1.0f / multiplier))
			{
				lowRed = i;
				break;
			}
		}

		for (int i = 0; i < n; i++)
		{
			if (redEnd < i * (1.0f / multiplier))
			{
				highRed = i;
				break;
			}
		}

		List<GameObject> conesList = new List<GameObject>();

		// Equal indices mean no marked part, as with the default 0,0 range, where both become 1.
		if(lowRed != highRed)
		{
			hasRed = true;
		}

		// Bad range bounds in turns for the Block. distance/n is the size of one step, such as
		// 0.25/13.
		float cBStart = distance / n * lowRed;
		float cBEnd = distance / n * (highRed+1);

		for (int i = 0; i <= n; i++)
		{
			
			// Angle in radians for ring i. Rings are spread evenly over the arc's length and start
			// at angle 0 whatever start is.
			float alpha = 2 * Mathf.PI * distance * ((float)i / n);
			newVertices[i * 4] = new Vector3(0, r * Mathf.Cos(alpha), r * Mathf.Sin(alpha));
			newVertices[i * 4 + 1] = new Vector3(depth, r * Mathf.Cos(alpha), r * Mathf.Sin(alpha));
			newVertices[i * 4 + 2] = new Vector3(0, (r - thickness) * Mathf.Cos(alpha), (r - thickness) * Mathf.Sin(alpha));
			newVertices[i * 4 + 3] = new Vector3(depth, (r - thickness) * Mathf.Cos(alpha), (r - thickness) * Mathf.Sin(alpha));
		}

		// Places one cone for each ring from lowRed to highRed inclusive.
		for (int i = 0; i <= n; i++)
		{
			if (hasRed && (i >= lowRed) && (i <= highRed))
			{
				var c = Instantiate(conePrefab);
				// Cone sits at the middle of the segment's outer front edge, moved 3 units left.
				c.transform.position = (newVertices[i * 4] + newVertices[(i + 1) * 4]) / 2 + Vector3.left * 3;
				conesList.Add(c);
			}
		}

		
		// Each segment takes 24 indices (four quads of two triangles), plus 12 for the two end
		// caps. Segments sent to submesh 1 leave their 24 slots at zero, which forms degenerate
		// triangles.
		int[] triangles = new int[n * 8 * 3 + 12];
		for (int i = 0; i < n; i++)
		{
			// A segment goes to submesh 1 if it lies in the marked range or, on end lines, in
			// every second group of three segments: steps 3–5, 9–11 and so on.
			if ((hasRed && (i >= lowRed) && (i <= highRed)) || (endLine && (i/3)%2 == 1))
			{
				// The four quads are, in order, the face at x = 0, the outer surface, the face at
				// x = depth and the inner surface.
				transparentIndices.Add(i * 4);
				transparentIndices.Add(i * 4 + 2);
				transparentIndices.Add((i + 1) * 4);
				transparentIndices.Add((i + 1) * 4);
				transparentIndices.Add(i * 4 + 2);
				transparentIndices.Add((i + 1) * 4 + 2);

				transparentIndices.Add(i * 4);
				transparentIndices.Add((i + 1) * 4);
				transparentIndices.Add((i + 1) * 4 + 1);
				transparentIndices.Add(i * 4);
				transparentIndices.Add((i + 1) * 4 + 1);
				transparentIndices.Add(i * 4 + 1);

				transparentIndices.Add(i * 4 + 1);
				transparentIndices.Add((i + 1) * 4 + 1);
				transparentIndices.Add((i + 1) * 4 + 3);
				transparentIndices.Add(i * 4 + 1);
				transparentIndices.Add((i + 1) * 4 + 3);
				transparentIndices.Add(i * 4 + 3);

				transparentIndices.Add(i * 4 + 3);
				transparentIndices.Add((i + 1) * 4 + 3);
				transparentIndices.Add((i + 1) * 4 + 2);
				transparentIndices.Add(i * 4 + 3);
				transparentIndices.Add((i + 1) * 4 + 2);
				transparentIndices.Add(i * 4 + 2);
			}
			else
			{
				triangles[i * 8 * 3 + 0] = i * 4;
				triangles[i * 8 * 3 + 1] = i * 4 + 2;
				triangles[i * 8 * 3 + 2] = (i + 1) * 4;
				triangles[i * 8 * 3 + 3] = (i + 1) * 4;
				triangles[i * 8 * 3 + 4] = i * 4 + 2;
				triangles[i * 8 * 3 + 5] = (i + 1) * 4 + 2;

				triangles[i * 8 * 3 + 6] = i * 4;
				triangles[i * 8 * 3 + 7] = (i + 1) * 4;
				triangles[i * 8 * 3 + 8] = (i + 1) * 4 + 1;
				triangles[i * 8 * 3 + 9] = i * 4;
				triangles[i * 8 * 3 + 10] = (i + 1) * 4 + 1;
				triangles[i * 8 * 3 + 11] = i * 4 + 1;

				triangles[i * 8 * 3 + 12] = i * 4 + 1;
				triangles[i * 8 * 3 + 13] = (i + 1) * 4 + 1;
				triangles[i * 8 * 3 + 14] = (i + 1) * 4 + 3;
				triangles[i * 8 * 3 + 15] = i * 4 + 1;
				triangles[i * 8 * 3 + 16] = (i + 1) * 4 + 3;
				triangles[i * 8 * 3 + 17] = i * 4 + 3;

				triangles[i * 8 * 3 + 18] = i * 4 + 3;
				triangles[i * 8 * 3 + 19] = (i + 1) * 4 + 3;
				triangles[i * 8 * 3 + 20] = (i + 1) * 4 + 2;
				triangles[i * 8 * 3 + 21] = i * 4 + 3;
				triangles[i * 8 * 3 + 22] = (i + 1) * 4 + 2;
				triangles[i * 8 * 3 + 23] = i * 4 + 2;
			}
		}

		// End caps that close the band at the first and the last ring.
		triangles[n * 8 * 3] = 0;
		triangles[n * 8 * 3 + 1] = 1;
		triangles[n * 8 * 3 + 2] = 2;
		triangles[n * 8 * 3 + 3] = 1;
		triangles[n * 8 * 3 + 4] = 3;
		triangles[n * 8 * 3 + 5] = 2;

		triangles[n * 8 * 3 + 6] = n * 4 + 3;
		triangles[n * 8 * 3 + 7] = n * 4 + 1;
		triangles[n * 8 * 3 + 8] = n * 4 + 2;
		triangles[n * 8 * 3 + 9] = n * 4 + 2;
		triangles[n * 8 * 3 + 10] = n * 4 + 1;
		triangles[n * 8 * 3 + 11] = n * 4;

		Vector2[] uvs = new Vector2[newVertices.Length];

		// Integer division gives n+1 rings. u is the ring index over n+1, so it stops just short
		// of 1.
		float sectionCount = newVertices.Length / 4;

		for (int i = 0; i < newVertices.Length; i++)
		{
			// v is 1 on both outer vertices, 0.5 on the inner vertex at x = 0 and 0 on the inner
			// vertex at x = depth.
			switch (i % 4)
			{
				case 0:
					uvs[i] = new Vector2((i / 4) / sectionCount, 1);
					break;
				case 1:
					uvs[i] = new Vector2((i / 4) / sectionCount, 1);
					break;
				case 2:
					uvs[i] = new Vector2((i / 4) / sectionCount, 0.5f);
					break;
				case 3:
					uvs[i] = new Vector2((i / 4) / sectionCount, 0f);
					break;
			}
		}

		GameObject go = Instantiate(blockPrefab);
		foreach(var cone in conesList)
		{
			cone.transform.parent = go.transform;
		}
		var block = go.GetComponent<Block>();
		block.cones = conesList;
		// The bad range is shrunk by 0.005 turns on each side.
		block.currentBadStart = cBStart+ 0.005f;
		block.currentBadEnd = cBEnd - 0.005f;
		block.badEnabled = hasRed;
		block.Initialize(start, end);

		// id counts the blocks this generator has made, giving each object a distinct name.
		go.name = "MY NEW OBJECT " + (id++).ToString();
		Mesh mesh = new Mesh();
		go.GetComponent<MeshFilter>().mesh = mesh;
		mesh.vertices = newVertices;
		mesh.uv = uvs;
		mesh.triangles = triangles;
		// subMeshCount has to be 2 before SetTriangles can fill submesh 1.
		mesh.subMeshCount = 2;
		mesh.SetTriangles(transparentIndices,1);
		mesh.RecalculateNormals();

		// Added after the mesh is assigned, so the collider picks up this mesh from the
		// MeshFilter.
		go.AddComponent<MeshCollider>();
		// Kinematic, so physics leaves it alone while scripts rotate and place it.
		Rigidbody rb = go.AddComponent<Rigidbody>();
		rb.isKinematic = true;

		return block;

	}
}
