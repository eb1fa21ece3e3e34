/*
 * Build assembles the level in one pass: it loads the scene, lays the floor and registers the same
 * box as walkable area, and creates the run and input managers. It then adds two players through
 * AddPlayer and two grab objects through AddItem, and finally the extraction point and the distant
 * monster. The main camera is a child of the local player and is handed to the GameDirector, so
 * AimAt only has to rotate it. The public fields let callers reach each piece afterwards.
 * LoadPlugin is separate from Build and puts the plugin on its own persistent GameObject.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

namespace FrogCourier.Example
{
    /// <summary>
    /// The small level that the game would load: a floor baked as walkable area, two players, a
    /// valuable, a plain item, an extraction point and a monster far off. The tests build theirs
    /// with it too.
    /// </summary>
    public sealed class ExampleLevel
    {
        public PlayerAvatar Player;
        public PlayerAvatar OtherPlayer;
        public Camera Camera;
        public PhysGrabObject Valuable;
        public PhysGrabObject Item;
        public ExtractionPoint Extraction;
        public Enemy Monster;
        public RunManager RunManager;

        /// <summary>The local player stands at the origin facing +z; the floor's top is at y = 0.</summary>
        public static ExampleLevel Build()
        {
            SceneManager.LoadScene("Level");
            var level = new ExampleLevel();

            // The cube spans y from -1 to 0 (centre -0.5, height 1) and x and z from -40 to 40.
            // The walkable box below repeats these numbers, so a change to one must be made to the
            // other.
            GameObject floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
            floor.name = "Floor";
            floor.transform.position = new Vector3(0f, -0.5f, 0f);
            floor.transform.localScale = new Vector3(80f, 1f, 80f);
            NavMesh.AddWalkableArea(new Bounds(new Vector3(0f, -0.5f, 0f), new Vector3(80f, 1f, 80f)));

            level.RunManager = new GameObject("Run Manager").AddComponent<RunManager>();
            // levelCurrent is set to a Level object other than levelMainMenu, with a different
            // name, so comparing the two does not find the run in the menu.
            level.RunManager.levelCurrent = new Level { name = "Level - Manor" };
            level.RunManager.levelMainMenu = new Level { name = "Level - Main Menu" };
            new GameObject("Input Manager").AddComponent<InputManager>();

            level.Player = AddPlayer("Аня", Vector3.zero, true);
            level.OtherPlayer = AddPlayer("Борис", new Vector3(-4f, 0f, 2f), false);
            var eye = new GameObject("Main Camera");
            // worldPositionStays is false, so the local offset below is measured from the player:
            // with the player at the origin, the eye is at (0, 1.6, 0).
            eye.transform.SetParent(level.Player.transform, false);
            eye.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            level.Camera = eye.AddComponent<Camera>();
            new GameObject("Game Director").AddComponent<GameDirector>().MainCamera = level.Camera;

            // Each item's centre height is half its size (0.6 / 2 = 0.3 here, and 0.4 / 2 = 0.2
            // for the flashlight), so both cubes rest on the floor's top.
            level.Valuable = AddItem("Vase", new Vector3(3f, 0.3f, 12f), 0.6f);
            ValuableObject valuable = level.Valuable.gameObject.AddComponent<ValuableObject>();
            valuable.dollarValueCurrent = 800f;
            // The valuableObject field is set by hand to the component just added to the same
            // GameObject.
            level.Valuable.valuableObject = valuable;
            level.Valuable.gameObject.AddComponent<PhysGrabObjectImpactDetector>();

            level.Item = AddItem("Flashlight Item", new Vector3(-3f, 0.2f, 9f), 0.4f);
            level.Item.gameObject.AddComponent<ItemAttributes>().item = new Item { itemName = "Flashlight" };

            var point = new GameObject("Extraction Point");
            point.transform.position = new Vector3(4f, 0f, 28f);
            var area = new GameObject("Extraction Area");
            // The area is a child with no offset, so it sits at the point's position: 28 m along z
            // from the player and 4 m along x.
            area.transform.SetParent(point.transform, false);
            level.Extraction = point.AddComponent<ExtractionPoint>();
            level.Extraction.extractionArea = area;
            RoundDirector director = new GameObject("Round Director").AddComponent<RoundDirector>();
            director.extractionPointCurrent = level.Extraction;
            director.extractionPointList.Add(level.Extraction);

            var monster = new GameObject("Enemy - Shadow");
            // The monster is about 39 m from the origin (sqrt(30² + 25²) ≈ 39.05), behind the
            // player, and still inside the floor's 40 m half-width on both axes.
            monster.transform.position = new Vector3(-30f, 0f, -25f);
            monster.AddComponent<EnemyParent>().enemyName = "Shadow";
            level.Monster = monster.AddComponent<Enemy>();
            level.Monster.Type = EnemyType.Medium;

            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            return level;
        }

        /// <summary>As BepInEx's chainloader does: a GameObject with the plugin added.</summary>
        public static FrogCourierPlugin LoadPlugin()
        {
            var manager = new GameObject("BepInEx_Manager");
            // The GameObject is marked to survive scene loads before the plugin is added to it.
            Object.DontDestroyOnLoad(manager);
            return manager.AddComponent<FrogCourierPlugin>();
        }

        /// <summary>Turns the local player's camera toward the point.</summary>
        public void AimAt(Vector3 point)
        {
            // The direction is taken from the camera's world position. Aiming at the valuable from
            // (0, 1.6, 0), for example, gives the direction (3, -1.3, 12).
            Camera.transform.rotation = Quaternion.LookRotation(point - Camera.transform.position, Vector3.up);
        }

        private static PlayerAvatar AddPlayer(string name, Vector3 position, bool local)
        {
            var go = new GameObject("Player " + name);
            go.transform.position = position;
            PlayerAvatar player = go.AddComponent<PlayerAvatar>();
            player.photonView = go.AddComponent<PhotonView>();
            // IsMine, isLocal and the colour all follow the one flag, so in Build only Player's
            // view is owned.
            player.photonView.IsMine = local;
            player.photonView.Owner = new Player { NickName = name };
            player.playerHealth = go.AddComponent<PlayerHealth>();
            player.playerHealth.health = 100;
            player.playerTransform = go.transform;
            player.playerName = name;
            player.isLocal = local;
            player.spawned = true;
            player.color = local ? new Color(0.2f, 0.5f, 0.9f) : new Color(0.9f, 0.3f, 0.3f);
            return player;
        }

        private static PhysGrabObject AddItem(string name, Vector3 position, float size)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.transform.position = position;
            go.transform.localScale = Vector3.one * size;
            // The Rigidbody is both added and stored in rb, and every item gets mass 2 whatever
            // its size.
            PhysGrabObject item = go.AddComponent<PhysGrabObject>();
            item.rb = go.AddComponent<Rigidbody>();
            item.rb.mass = 2f;
            return item;
        }
    }
}
