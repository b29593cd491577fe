using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof (MeshFilter), typeof (MeshRenderer))]
public class VoxelTrailRenderer : MonoBehaviour
{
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
    if (this.trailMesh == (Object) null)
    {
      this.trailMesh = new Mesh();
      this.trailMesh.hideFlags = HideFlags.HideAndDontSave;
      this.GetComponent<MeshFilter>().sharedMesh = this.trailMesh;
    }
    this.renderer.castShadows = false;
    this.renderer.receiveShadows = false;
  }

  private void OnDisable()
  {
    if (!(this.trailMesh != (Object) null))
      return;
    this.GetComponent<MeshFilter>().mesh = (Mesh) null;
    Object.DestroyImmediate((Object) this.trailMesh);
    this.trailMesh = (Mesh) null;
  }

  public int GetNodeCount()
  {
    return this.nodeList.Count;
  }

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
    int num1 = count;
    Vector3 vector3_1 = this.transform.InverseTransformPoint(this.dragPos);
    Vector3 normalized = this.transform.InverseTransformDirection(this.dragTangent).normalized;
    Vector3 vector = this.transform.InverseTransformDirection(this.dragNormal);
    int num2 = count * 2 + 2;
    int num3 = count * 6;
    if (this.dragging)
    {
      ++num1;
      num2 += 2;
      num3 += 6;
    }
    float num4 = (float) count;
    float magnitude = (vector3_1 - (this.nodeList[count - 1].Position + this.nodeList[count - 1].Tangent)).magnitude;
    float num5 = num4 + magnitude;
    this.vertices = new Vector3[num2];
    this.uv = new Vector2[num2];
    this.normals = new Vector3[num2];
    this.colors = new Color[num2];
    this.triangles = new int[num3];
    int num6 = 0;
    for (int index = 0; index <= num1; ++index)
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
          position = vector3_1;
          tangent = normalized;
          normal = vector;
        }
        voxelTrailNode = new VoxelTrailRenderer.VoxelTrailNode()
        {
          Position = position,
          Tangent = tangent,
          Normal = normal,
          TimeToLive = this.dragLifeTime
        };
      }
      voxelTrailNode.Tangent = voxelTrailNode.Tangent.normalized * 0.5f;
      Vector3 vector3_2 = Vector3.Cross(voxelTrailNode.Normal, voxelTrailNode.Tangent).normalized * 0.5f;
      int index1 = index * 2;
      if (index < count)
      {
        this.vertices[index1] = voxelTrailNode.Position - voxelTrailNode.Tangent + vector3_2;
        this.vertices[index1 + 1] = voxelTrailNode.Position - voxelTrailNode.Tangent - vector3_2;
      }
      else if (index == count)
      {
        this.vertices[index1] = voxelTrailNode.Position + voxelTrailNode.Tangent + vector3_2;
        this.vertices[index1 + 1] = voxelTrailNode.Position + voxelTrailNode.Tangent - vector3_2;
      }
      else
      {
        this.vertices[index1] = voxelTrailNode.Position + vector3_2;
        this.vertices[index1 + 1] = voxelTrailNode.Position - vector3_2;
      }
      float num7 = Mathf.Clamp01(index >= num1 ? 1f : (float) index / num5 - (1f - voxelTrailNode.TimeToLive / this.NodeLifetime));
      float time = this.curve.Evaluate(num7);
      this.uv[index1] = new Vector2(time, 1f);
      this.uv[index1 + 1] = new Vector2(time, 0.0f);
      this.normals[index1] = voxelTrailNode.Normal;
      this.normals[index1 + 1] = voxelTrailNode.Normal;
      Color white = Color.white;
      white.a = voxelTrailNode.TimeToLive / this.NodeLifetime;
      this.colors[index1] = white;
      this.colors[index1 + 1] = white;
      if (index < count || index == count && this.dragging)
      {
        int index2 = index * 6;
        this.triangles[index2] = num6;
        this.triangles[index2 + 1] = num6 + 1;
        this.triangles[index2 + 2] = num6 + 2;
        this.triangles[index2 + 3] = num6 + 2;
        this.triangles[index2 + 4] = num6 + 1;
        this.triangles[index2 + 5] = num6 + 3;
      }
      num6 += 2;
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
      if ((double) this.nodeList[index].TimeToLive <= 0.0)
        ++this.removeCount;
    }
    if (this.removeCount > 0)
      this.nodeList.RemoveRange(0, this.removeCount);
    if (this.nodeList.Count > 0)
      this.UpdateMesh();
    else
      Object.Destroy((Object) this.gameObject);
  }

  public class VoxelTrailNode
  {
    public Vector3 Position;
    public Vector3 Normal;
    public Vector3 Tangent;
    public float TimeToLive;
  }
}
