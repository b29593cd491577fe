// The game's Resources folder (Unity's Assets/Resources, missing here): every path the scripts load, as blank
// placeholders (materials without pixels, empty textures, named shaders and font) and the prefabs built in code.
using UnityEngine;
using UnityHost;

public static partial class Scenes
{
	static Shader blankShader;

	public static Material BlankMaterial(string name)
	{
		if (blankShader == null)
			blankShader = Assets.Shader("Blank");
		Material m = new Material(blankShader);
		m.name = name;
		return m;
	}

	static void Resources()
	{
		Host.RegisterResource("Fonts/Megaton/Megaton", Assets.Font("Megaton"));
		Host.RegisterResource("Shaders/VoxelLightExpansion", Assets.Shader("VoxelLightExpansion"));
		Host.RegisterResource("Shaders/VoxelLightExpansion(AO)", Assets.Shader("VoxelLightExpansion(AO)"));
		foreach (string path in new[] { "Materials/Interface/CoinSymbol", "Materials/Interface/CoinSymbolEmpty", "Materials/Traps/DissolvingBlockSolid",
			"Materials/Traps/Dissolving_Block", "Materials/Voxel/BackgroundVoxel" })
			Host.RegisterResource(path, BlankMaterial(path.Substring(path.LastIndexOf('/') + 1)));
		// VoxelChunk asks for its theme in capitals ("NORMAL"), Checkpoint for "normal": Unity's lookup ignores case, one material serves both.
		foreach (string theme in new[] { "NORMAL", "ICE", "SAND", "LAVA" })
			foreach (string name in new[] { "Voxel", "Voxel(AO)", "VoxelConstruction", "VoxelOutline", "VoxelFlab", "VoxelAudio", "VoxelBackgroundFlab" })
			{
				Material m = BlankMaterial(name);
				Host.RegisterResource("Materials/Voxel/" + theme + "/" + name, m);
				if (theme == "NORMAL")
					Host.RegisterResource("Materials/Voxel/normal/" + name, m);
			}
		foreach (string name in new[] { "Box2", "Collectables", "CollectablesEmpty", "Pause", "Resume", "InputNormalUp", "InputNormalDown", "InputNormalLeft",
			"InputNormalRight", "InputTiltUp", "InputTiltDown", "InputTiltLeft", "InputTiltRight" })
			BlankTexture("Textures/Interface/HUD/" + name);
		BlankTexture("Textures/Interface/Menu/Lock");
		foreach (string name in new[] { "tex_heatplate", "tex_heatplate_prewarm1", "tex_heatplate_prewarm2", "tex_heatplate_prewarm3" })
			BlankTexture("Textures/Traps/" + name);

		// A turret's (and the tentacle sentry's) shot: it flies on its own (Bullet) and hurts what its trigger touches.
		GameObject bullet = Root("Bullet", Vector3.zero);
		bullet.transform.localScale = Vector3.one * .3f;
		Renderable(bullet, "Bullet");
		bullet.AddComponent<SphereCollider>().isTrigger = true;
		bullet.AddComponent<Bullet>().damage = 1;
		Prefab("Prefabs/Traps/Bullet", bullet);

		// The goal's light column (LevelEnd fades its "_SecondColor").
		GameObject holo = Root("LevelEndHolo", Vector3.zero);
		Renderable(holo, "LevelEndHolo");
		Prefab("Prefabs/Interactives/LevelEndHolo", holo);

		// The menu's lock over a locked level button and the score a world needs to unlock.
		GameObject lockSymbol = Root("LockSymbol", Vector3.zero);
		Renderable(lockSymbol, "LockSymbol");
		Prefab("Prefabs/LockSymbol", lockSymbol);
		GameObject scoreText = Root("UnlockScoreText", Vector3.zero);
		Renderable(scoreText, "UnlockScoreText");
		scoreText.AddComponent<TextMesh>();
		Prefab("Prefabs/UnlockScoreText", scoreText);
	}

	static void BlankTexture(string path)
	{
		Texture2D t = new Texture2D(4, 4);
		t.name = path.Substring(path.LastIndexOf('/') + 1);
		Host.RegisterResource(path, t);
	}
}
