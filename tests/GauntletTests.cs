/*
 * Checks that the gauntlet spawner's waves grow by one enemy at a time. Wave n holds n enemies,
 * and a new wave is announced only once every enemy is down. The player's aircraft at height 500
 * is the spawn centre; enemies must appear at height 1000 within 500 horizontally of it. Each loop
 * waits for a wave, checks types and placement, confirms no extra spawns, then crashes all
 * enemies.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class GauntletTests
{
    /// <summary>
    /// Spawned enemies are clones, so the match is on the prefab name plus "(Clone)".
    /// </summary>
    static Fighter[] Enemies(string name) { return Object.FindObjectsOfType<Fighter>().Where(f => f.name == name + "(Clone)").ToArray(); }

    // The gauntlet: the spawner on the Director's object, with the player's aircraft placed in the
    // arena as its centre and two enemy types; waves begin when the game does.
    [Fact]
    public void WavesGrowOnceEveryEnemyIsDown() { Isolated.Run(Waves, Isolated.NewFolder()); }

    static void Waves(string folder)
    {
        var aero = Arena.Aero("player");
        Arena.Booted(folder, aero);
        var centre = Object.Instantiate(aero, new Vector3(0, 500, 0), Quaternion.identity).GetComponent<Fighter>();
        var text = Play.Object("WaveText", go => go.AddComponent<TextMesh>()).GetComponent<TextMesh>();
        Arena.Director(1, go =>
        {
            var spawner = go.AddComponent<GauntletSpawner>();
            spawner.player = centre;
            spawner.waveDisplay = text;
            spawner.enemyPrefabs = new[] { Arena.Aero("bandit"), Arena.Aero("ace") };
        }, true);
        Host.Frames(2);
        // Two frames in, the text announces wave 1 and no enemies have spawned yet.
        Assert.Equal("wave 1", text.text);
        Assert.Empty(Enemies("bandit"));
        for (int wave = 1; wave <= 4; wave++)
        {
            Assert.True(Play.Until(() => Enemies("bandit").Length + Enemies("ace").Length == wave, 400));
            // The wave text is cleared while a wave is in play.
            Assert.Equal("", text.text);
            // Every third enemy after the first is of the next type.
            Assert.Equal(wave == 4 ? 1 : 0, Enemies("ace").Length);
            foreach (var enemy in Enemies("bandit").Concat(Enemies("ace")))
            {
                Assert.Equal(1000f, enemy.transform.position.y, 1);
                var offset = enemy.transform.position - centre.transform.position;
                offset.y = 0;
                // The 0.1 over 500 leaves room for rounding.
                Assert.InRange(offset.magnitude, 0f, 500.1f);
            }
            Host.Seconds(1f);
            // A second later the count is unchanged, so nothing more spawns while enemies remain.
            Assert.Equal(wave, Enemies("bandit").Length + Enemies("ace").Length);
            foreach (var enemy in Enemies("bandit").Concat(Enemies("ace")))
                Arena.Crash(enemy.gameObject);
            Host.Frames(2);
            // Crashing every enemy moves the text on to the next wave within two frames.
            Assert.Equal("wave " + (wave + 1), text.text);
        }
        Play.NoExceptions();
    }
}
