/*
 * Builds a title scene and a run scene from code through the Host.SceneLoaded hook, then drives
 * input and checks the whole run end to end. BulletPrefab, Group and Hull assemble the prefabs:
 * one shared shot, one turret, one course chunk and one level end, plus the player's weapon
 * groups. Run loads the title and holds Fire until the run scene loads. It then checks the course
 * built ahead of the player, flight, turret fire, the HUD, and the step from the ground stage's
 * level end into the air-to-air stage.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class FoxRunTests
{
    // A shot: the Bullet, its body and collider, and the "graphics" child weapons read the mesh of.
    internal static GameObject BulletPrefab(string name)
    {
        var prefab = Host.Prefab(name);
        // Gravity is off so nothing but the shot's own motion moves it; the trigger collider means
        // hits arrive as OnTriggerEnter, which the test later sends by hand.
        prefab.AddComponent<Rigidbody>().useGravity = false;
        prefab.AddComponent<SphereCollider>().isTrigger = true;
        // The player's health bar reading 0.75 after one turret hit rests on this damage of 25.
        prefab.AddComponent<Bullet>().damage = 25;
        Host.Child(prefab, "graphics").AddComponent<MeshFilter>();
        return prefab;
    }

    // A weapon group under the owner (made if missing): one weapon firing the bullet.
    internal static void Group(GameObject owner, string name, GameObject bullet, float rate)
    {
        // An existing group of that name is reused, so calling Group twice with one name puts both
        // weapons under one group object.
        var group = owner.transform.Find(name);
        var weapon = Host.Child(group != null ? group.gameObject : Host.Child(owner, name), "weapon").AddComponent<Weapon>();
        weapon.owner = owner.transform;
        weapon.bulletPrefab = bullet;
        weapon.replaceMaterial = false;
        weapon.rate = rate;
    }

    /// <summary>
    /// Gives an object a Destroyable on a team; the run puts the player on team 1 and the turret on
    /// team 2.
    /// </summary>
    static Destroyable Hull(GameObject go, int team)
    {
        var d = go.AddComponent<Destroyable>();
        d.team = team;
        d.dontUseTeamMaterial = true;
        return d;
    }

    static void TitleScene()
    {
        Play.Object("FoxRunTitle", go =>
        {
            var title = go.AddComponent<FoxRunTitle>();
            // p1Image is a plain RectTransform child; the test reads its active state to see that
            // a player has joined on the title.
            var image = new GameObject("p1", typeof(RectTransform));
            image.transform.SetParent(go.transform);
            title.p1Image = (RectTransform)image.transform;
            title.playerPrompt = Host.Child(go, "prompt").AddComponent<Text>();
        });
    }

    // The run: the player's aircraft with its controls, the course generator with a ground stage
    // (chunks with a turret socket, a turret prefab, the level end) and an air-to-air stage, and
    // the HUD.
    static void RunScene()
    {
        // The turret and both player groups fire this same shot prefab.
        var shot = BulletPrefab("shot");
        var tower = Host.Prefab("Tower");
        Hull(tower, 2);
        tower.AddComponent<FoxRunAITower>().rotateSpeed = 50f;
        Group(tower, "primary", shot, 0.5f);
        var chunk = Host.Prefab("Chunk");
        // The socket sits 5 above the chunk's origin.
        Host.Child(chunk, "socket").transform.localPosition = new Vector3(0, 5, 0);
        var end = Host.Prefab("LevelEnd");
        end.AddComponent<BoxCollider>().isTrigger = true;
        end.AddComponent<LevelEndTrigger>();

        var player = Play.Object("Foxrunner", go =>
        {
            go.transform.position = new Vector3(0, 20, 0);
            var body = go.AddComponent<Rigidbody>();
            body.useGravity = false;
#pragma warning disable 618
            body.drag = 1f;
#pragma warning restore 618
            go.AddComponent<BoxCollider>();
            Hull(go, 1);
            var controller = go.AddComponent<FoxRunController>();
            var airfoil = go.AddComponent<FoxRunAirfoil>();
            airfoil.maxThrust = 5000f;
            airfoil.yprSpeed = new Vector3(60f, 60f, 90f);
            airfoil.bankingRoll = true;
            // Bounds takes a centre and a full size, so this allows x from -20 to 20 and y from 5
            // to 35 around the start height of 20.
            airfoil.bounds = new Bounds(new Vector3(0, 20, 0), new Vector3(40, 30, 100000));
            Group(go, "primary", shot, 0.1f);
            Group(go, "secondary", shot, 0.1f);
            // The groups were created just above, so the Find calls on the next lines return them.
            controller.airfoil = airfoil;
            controller.primaryWeaponGroup = go.transform.Find("primary");
            controller.secondaryWeaponGroup = go.transform.Find("secondary");
        });
        var generator = Play.Object("LevelGenerator", go =>
        {
            var g = go.AddComponent<FoxRunLevelGenerator>();
            g.player = player.transform;
            g.lookAhead = 300f;
            // The ground stage ends at 500 and puts a turret on every chunk because defenseChance
            // is 1. The 5000-long second stage is air-to-air and spawns the two bandit prefabs.
            g.subLevels = new[]
            {
                new LevelGenerationData { levelEndDistance = 500, levelEndPrefab = end, defenseChance = 1f, defensePrefab = tower, prefabs = new[] { chunk } },
                new LevelGenerationData { levelEndDistance = 5000, airToAir = true, prefabs = new[] { Host.Prefab("BanditBehind"), Host.Prefab("BanditAhead") } }
            };
        }).GetComponent<FoxRunLevelGenerator>();
        Play.Object("GUI", go =>
        {
            var gui = go.AddComponent<FoxRunGUI>();
            // The player object already exists here, so the HUD can take its airfoil and the
            // generator found above.
            gui.airfoil = player.GetComponent<FoxRunAirfoil>();
            gui.levelGenerator = generator;
            gui.healthBar = Host.Child(go, "health").AddComponent<Slider>();
            gui.progressBar = Host.Child(go, "progress").AddComponent<Slider>();
            gui.time = Host.Child(go, "time").AddComponent<Text>();
        });
    }

    /// <summary>
    /// FindObjectsOfType skips inactive objects by default, so these counts cover only active
    /// objects with the exact name.
    /// </summary>
    static GameObject[] Named(string name) { return Object.FindObjectsOfType<Transform>().Where(t => t.name == name).Select(t => t.gameObject).ToArray(); }

    // Holding Fire on the title starts the run; the player flies it with thrust, stick and guns;
    // the course is built ahead with turrets that aim and fire at the player; the level end starts
    // the air-to-air stage; the HUD follows health, progress and time.
    [Fact]
    public void TitleLeadsToTheRunAndItsStages() { Isolated.Run(Run, Isolated.NewFolder()); }

    static void Run(string folder)
    {
        Play.Booted(folder);
#pragma warning disable 618
        // A fixed seed makes the generated course repeat from run to run; warning 618 is silenced
        // because the setter is obsolete.
        Random.seed = 12;
#pragma warning restore 618
        // The hook is added before LoadScene so that the first load already builds the title.
        Host.SceneLoaded += (scene, mode) =>
        {
            if (scene == "foxrun_title")
                TitleScene();
            else if (scene == "foxrun")
                RunScene();
        };
        SceneManager.LoadScene("foxrun_title");
        Host.Frames(30);
        var title = Object.FindObjectOfType<FoxRunTitle>();
        // Thirty frames in, with no input, no player has joined yet.
        Assert.False(title.p1Image.gameObject.activeSelf);
        // Fire is held for every Rewired player, so it does not matter which player the title
        // listens to.
        foreach (var p in Rewired.ReInput.players.Players)
            Host.Action(p.id, "Fire", 1f);
        Host.Seconds(0.5f);
        // Half a second in, the title still shows but marks player one as joined; the change of
        // scene comes later.
        Assert.Equal("foxrun_title", Host.ActiveScene);
        Assert.True(title.p1Image.gameObject.activeSelf);
        Assert.True(Play.Until(() => Host.ActiveScene == "foxrun", 60));
        // Input is released so the held Fire does not carry into the run.
        Host.ReleaseInput();
        Host.Frame();

        var player = GameObject.Find("Foxrunner");
        var airfoil = player.GetComponent<FoxRunAirfoil>();
        var generator = Object.FindObjectOfType<FoxRunLevelGenerator>();
        var gui = Object.FindObjectOfType<FoxRunGUI>();
        // The ground stage is built 300 ahead: one open chunk per 100-long sector, each with its turret.
        Assert.InRange(generator.generatedDistance - player.transform.position.z, 300f, 400f);
        // For example, with generatedDistance 420 there are 4 sectors, so the test expects 4
        // chunks and 4 turrets.
        int sectors = (int)(generator.generatedDistance / 100f);
        Assert.Equal(sectors, Named("Chunk(Clone)").Length);
        Assert.Equal(sectors, Object.FindObjectsOfType<FoxRunAITower>().Length);
        Assert.All(Object.FindObjectsOfType<FoxRunAITower>(), t => Assert.Equal("Chunk(Clone)", t.transform.parent.name));

        Host.Action(0, "Thrust", 1f);
        Host.Action(0, "Move Horizontal", 1f);
        Host.Action(0, "Fire", 1f);
        Host.Seconds(1f);
        // One second of full thrust and right stick must raise the throttle above 1.2, move the
        // aircraft forward and right, and bank it past 10 degrees.
        Assert.True(airfoil.throttle > 1.2f);
        Assert.True(player.transform.position.z > 20f);
        Assert.True(player.transform.position.x > 1f);
        Assert.True(airfoil.bankAngle > 10f);
        var bullets = Object.FindObjectsOfType<Bullet>();
        Assert.Contains(bullets, b => b.owner == player);
        // These are shots whose owner carries a FoxRunAITower, proving the turrets fire without
        // any input.
        var shooters = bullets.Where(b => b.owner != null && b.owner.GetComponent<FoxRunAITower>() != null).ToArray();
        Assert.NotEmpty(shooters);
        var turret = shooters[0].owner.transform;
        // The turret must face within 45 degrees of the line from its primary group to the player.
        Assert.True(Vector3.Angle(turret.forward, player.transform.position - turret.Find("primary").position) < 45f);

        // A turret's shot hits the player; the HUD shows the health left, the progress and the time.
        shooters[0].SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
        Host.Action(0, "Move Horizontal", 0f);
        Host.Action(0, "Fire", 0f);
        Host.Frame();
        Assert.Equal(0.75f, gui.healthBar.value);
        // Progress is z over the ground stage's 500 length; at z 40 the bar reads 0.08.
        Assert.Equal(player.transform.position.z / 500f, gui.progressBar.value, 3);
        Assert.Equal("0:1", gui.time.text);

        // The course stops at the stage's end, where the level end stands.
        Assert.True(Play.Until(() => Named("LevelEnd(Clone)").Length == 1, 600));
        var end = Named("LevelEnd(Clone)")[0];
        Assert.Equal(500f, end.transform.position.z);
        // 500 over 100-long sectors gives 5 chunks, and none are built past the level end.
        Assert.Equal(5, Named("Chunk(Clone)").Length);
        Assert.True(Play.Until(() => player.transform.position.z >= 500f, 600));
        end.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
        // After the level end is touched and 3.2 seconds pass, the generator is on the second
        // stage and has spawned bandits. Progress restarts near zero against the 5000-long stage.
        Host.Seconds(3.2f);
        Assert.Equal(1, generator.subLevelIndex);
        Assert.NotEmpty(Named("BanditBehind(Clone)").Concat(Named("BanditAhead(Clone)")));
        Assert.InRange(gui.progressBar.value, 0f, 0.1f);
        // Fails if any exception was logged during the run.
        Play.NoExceptions();
    }
}
