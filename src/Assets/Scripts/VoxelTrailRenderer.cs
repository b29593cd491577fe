/*
 * Builds a ribbon mesh each frame from a list of timed nodes held in this object's local space,
 * plus an optional live segment to a drag point. AddNode appends nodes, the drag properties
 * describe the moving end, and LateUpdate ages every node, drops expired ones and rebuilds the
 * mesh through UpdateMesh. Once no node is left the whole GameObject is destroyed, so a node has
 * to be added before its first LateUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof (MeshFilter), typeof (MeshRenderer))]
public class VoxelTrailRenderer : MonoBehaviour
{
  /// <summary>
  /// Nodes are stored oldest first. Every node starts at NodeLifetime and ages by the same step, so
  /// expired nodes form a prefix of the list, which LateUpdate relies on.
  /// </summary>
  private List<VoxelTrailRenderer.VoxelTrailNode> nodeList = new List<VoxelTrailRenderer.VoxelTrailNode>();
  public float NodeLifetime = 3f;
  public AnimationCurve curve;
  private Mesh trailMesh;
  private Vector3[] vertices;
  private Vector2[] uv;
  private Vector3[] normals;
  private Color[] colors;
  private int[] triangles;
  private int removeCount;
  private bool dragging;
  private Vector3 dragPos;
  private Vector3 dragNormal;
  private Vector3 dragTangent;
  private float dragLifeTime;

  public bool IsDragging
  {
    get
    {
      return this.dragging;
    }
    set
    {
      this.dragging = value;
    }
  }

  public Vector3 DragPosition
  {
    get
    {
      return this.dragPos;
    }
    set
    {
      this.dragPos = value;
      // Each new drag position restarts the lifetime that UpdateMesh gives to the closing pair and
      // the drag pair.
      this.dragLifeTime = this.NodeLifetime;
    }
  }

  public Vector3 DragNormal
  {
    get
    {
      return this.dragNormal;
    }
    set
    {
      this.dragNormal = value;
    }
  }

  public Vector3 DragTangent
  {
    get
    {
      return this.dragTangent;
    }
    set
    {
      this.dragTangent = value;
    }
  }

  private void OnEnable()
  {
    if (this.trailMesh == null)
    {
      this.trailMesh = new Mesh();
      // The mesh exists only at runtime and is not saved with the scene. OnDisable destroys it,
      // and the next OnEnable makes a fresh one.
      this.trailMesh.hideFlags = HideFlags.HideAndDontSave;
      this.GetComponent<MeshFilter>().sharedMesh = this.trailMesh;
    }
    this.renderer.castShadows = false;
    this.renderer.receiveShadows = false;
  }

  private void OnDisable()
  {
    if (this.trailMesh == null)
      return;
    this.GetComponent<MeshFilter>().mesh = null;
    Object.DestroyImmediate(this.trailMesh);
    this.trailMesh = null;
  }

  public int GetNodeCount()
  {
    return this.nodeList.Count;
  }

  /// <summary>
  /// Returns the stored node object itself, so changes made through it show up in the next mesh.
  /// </summary>
  public VoxelTrailRenderer.VoxelTrailNode GetNode(int index)
  {
    return this.nodeList[index];
  }

  private void UpdateMesh()
  {
    this.trailMesh.Clear();
    if (this.nodeList.Count == 0)
      return;
    int count = this.nodeList.Count;
    int lastIndex = count;
    Vector3 localDragPos = this.transform.InverseTransformPoint(this.dragPos);
    Vector3 localDragTangent = this.transform.InverseTransformDirection(this.dragTangent).normalized;
    Vector3 localDragNormal = this.transform.InverseTransformDirection(this.dragNormal);
    // Each node contributes its back edge pair, one more pair closes the last node's front edge,
    // and dragging adds a pair at the drag point. Every quad needs six indices.
    int vertexCount = count * 2 + 2;
    int triangleIndexCount = count * 6;
    if (this.dragging)
    {
      ++lastIndex;
      vertexCount += 2;
      triangleIndexCount += 6;
    }
    // This is the gap from the front edge of the last node to the drag point, counted in node
    // units. trailLength is the node count plus this gap, so 4 nodes and a gap of 2 give 6.
    float dragDistance = (localDragPos - (this.nodeList[count - 1].Position + this.nodeList[count - 1].Tangent)).magnitude;
    float trailLength = count + dragDistance;
    this.vertices = new Vector3[vertexCount];
    this.uv = new Vector2[vertexCount];
    this.normals = new Vector3[vertexCount];
    this.colors = new Color[vertexCount];
    this.triangles = new int[triangleIndexCount];
    int firstVertex = 0;
    for (int index = 0; index <= lastIndex; ++index)
    {
      VoxelTrailRenderer.VoxelTrailNode voxelTrailNode;
      if (index < count)
      {
        voxelTrailNode = this.nodeList[index];
      }
      else
      {
        Vector3 position;
        Vector3 tangent;
        Vector3 normal;
        if (index == count)
        {
          position = this.nodeList[index - 1].Position;
          tangent = this.nodeList[index - 1].Tangent;
          normal = this.nodeList[index - 1].Normal;
        }
        else
        {
          position = localDragPos;
          tangent = localDragTangent;
          normal = localDragNormal;
        }
        voxelTrailNode = new VoxelTrailRenderer.VoxelTrailNode()
        {
          Position = position,
          Tangent = tangent,
          Normal = normal,
          TimeToLive = this.dragLifeTime
        };
      }
      // Tangent and side are both half a unit long, so each node spans one unit along the trail
      // and one unit across it.
      voxelTrailNode.Tangent = voxelTrailNode.Tangent.normalized * 0.5f;
      Vector3 side = Vector3.Cross(voxelTrailNode.Normal, voxelTrailNode.Tangent).normalized * 0.5f;
      int vertexIndex = index * 2;
      if (index < count)
      {
        this.vertices[vertexIndex] = voxelTrailNode.Position - voxelTrailNode.Tangent + side;
        this.vertices[vertexIndex + 1] = voxelTrailNode.Position - voxelTrailNode.Tangent - side;
      }
      else if (index == count)
      {
        this.vertices[vertexIndex] = voxelTrailNode.Position + voxelTrailNode.Tangent + side;
        this.vertices[vertexIndex + 1] = voxelTrailNode.Position + voxelTrailNode.Tangent - side;
      }
      else
      {
        this.vertices[vertexIndex] = voxelTrailNode.Position + side;
        this.vertices[vertexIndex + 1] = voxelTrailNode.Position - side;
      }
      // The last pair always gets 1, and other pairs move toward 0 as they age. For example, index
      // 3 of a trailLength of 6 at half its life gives 0.5 - 0.5 = 0.
      float progress = Mathf.Clamp01(index >= lastIndex ? 1f : index / trailLength - (1f - voxelTrailNode.TimeToLive / this.NodeLifetime));
      float u = this.curve.Evaluate(progress);
      this.uv[vertexIndex] = new Vector2(u, 1f);
      this.uv[vertexIndex + 1] = new Vector2(u, 0.0f);
      this.normals[vertexIndex] = voxelTrailNode.Normal;
      this.normals[vertexIndex + 1] = voxelTrailNode.Normal;
      Color color = Color.white;
      color.a = voxelTrailNode.TimeToLive / this.NodeLifetime;
      this.colors[vertexIndex] = color;
      this.colors[vertexIndex + 1] = color;
      // Builds the quad from this pair to the next. Every node gets one, and the closing pair gets
      // one only when a drag pair follows it.
      if (index < count || index == count && this.dragging)
      {
        int triangleIndex = index * 6;
        this.triangles[triangleIndex] = firstVertex;
        this.triangles[triangleIndex + 1] = firstVertex + 1;
        this.triangles[triangleIndex + 2] = firstVertex + 2;
        this.triangles[triangleIndex + 3] = firstVertex + 2;
        this.triangles[triangleIndex + 4] = firstVertex + 1;
        this.triangles[triangleIndex + 5] = firstVertex + 3;
      }
      firstVertex += 2;
    }
    this.trailMesh.vertices = this.vertices;
    this.trailMesh.uv = this.uv;
    this.trailMesh.normals = this.normals;
    this.trailMesh.colors = this.colors;
    this.trailMesh.triangles = this.triangles;
  }

  public void AddNode(Vector3 position, Vector3 normal, Vector3 tangent)
  {
    this.nodeList.Add(new VoxelTrailRenderer.VoxelTrailNode()
    {
      Position = this.transform.InverseTransformPoint(position),
      Normal = this.transform.InverseTransformDirection(normal),
      Tangent = this.transform.InverseTransformDirection(tangent),
      TimeToLive = this.NodeLifetime
    });
  }

  private void LateUpdate()
  {
    this.dragLifeTime -= Time.deltaTime;
    this.removeCount = 0;
    for (int index = 0; index < this.nodeList.Count; ++index)
    {
      this.nodeList[index].TimeToLive -= Time.deltaTime;
      if (this.nodeList[index].TimeToLive <= 0f)
        ++this.removeCount;
    }
    // Removing from the front works because the expired nodes are the oldest ones.
    if (this.removeCount > 0)
      this.nodeList.RemoveRange(0, this.removeCount);
    if (this.nodeList.Count > 0)
      this.UpdateMesh();
    else
      Object.Destroy(this.gameObject);
  }

  public class VoxelTrailNode
  {
    public Vector3 Position;
    public Vector3 Normal;
    public Vector3 Tangent;
    public float TimeToLive;
  }
}
