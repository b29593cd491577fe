/*
 * Places the player at the level start on load. It reuses the object tagged Player or instantiates
 * PlayerPrefab, registers this transform as the respawn point, and moves the player SpawnHeight
 * along this object's local up axis.
 */
using UnityEngine;

public class LevelStart : MonoBehaviour {
  public PlayerController PlayerPrefab;
  public float SpawnHeight;

  void Awake () {
    var playerObj = GameObject.FindWithTag("Player");
    var player = (playerObj == null) ? (PlayerController)Instantiate(PlayerPrefab) 
      : playerObj.GetComponent<PlayerController>();

    player.SetRespawnPoint(transform);

    // TransformPoint applies this object's rotation and scale, so a tilted start spawns along its
    // tilted up axis.
    var spawnPoint = transform.TransformPoint(new Vector3(0, SpawnHeight, 0));
    player.transform.position = spawnPoint;
  }

  /// <summary>
  /// In the editor, draws the spawn offset line and a box at the base.
  /// </summary>
  void OnDrawGizmos() {
    RenderUtilities.CreateLineMaterial();
    var spawnPosition = transform.TransformPoint(new Vector3(0, SpawnHeight, 0));
    Gizmos.color = new Color(.9f, .5f, 0);
    Gizmos.DrawLine (transform.position, spawnPosition);
    RenderUtilities.DrawBox(transform.position, transform.rotation, Gizmos.color);
  }
}
