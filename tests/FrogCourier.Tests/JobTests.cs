/*
 * Runs the plugin end to end inside GameHost, one test per frog job. Each test makes a host, may
 * edit the example level through a setup callback, and may override settings given as (section,
 * key, value) tuples. It then moves simulated time on with Run, RunUntil or RunUntilSeen and
 * checks the log, the HUD lines, the frog's status text and where objects ended up. Key presses
 * and Command play the player's part, and GameHost's static Flat does every position comparison.
 */
using System;
using System.IO;
using System.Linq;
using FrogCourier.Example;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using Xunit;
using static FrogCourier.Tests.GameHost;
using Object = UnityEngine.Object;

namespace FrogCourier.Tests
{
    /// <summary>One test a job, through the plugin as the host loads it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Offset from the owner where a following frog is expected to stand, 2 m aside and 6 m
        /// behind; the default owner is at the origin, so the first following test compares with
        /// Anchor alone.
        /// </summary>
        private static readonly Vector3 Anchor = new Vector3(2f, 0f, -6f);

        [Fact]
        public void LoadingWritesEverySettingUsesTheEditedKeyAndSurvivesASceneLoad()
        {
            // No setup callback; the single setting rebinds the command key to G, where the other
            // tests press R.
            using var game = new GameHost(null, ("1. Управление", "Кнопка", "G"));

            // The start-up message must already name G, so the edited setting has to be in force
            // before that line is logged.
            Assert.Contains("Frog Courier v1.2.1 loaded. G = отправить/вернуть жабу.", game.Log);
            string[] lines = File.ReadAllLines(game.ConfigPath);
            // All 30 settings are written, each with one line beginning with two hashes, so adding
            // or removing a setting changes both counts.
            Assert.Equal(30, lines.Count(l => l.Contains(" = ")));
            Assert.Equal(30, lines.Count(l => l.StartsWith("## ")));
            Assert.Contains("Кнопка = G", lines);

            // Building a second level plays the part of a scene load: after a second its HUD
            // prompt names G, two frogs exist in all, and G starts a fetch of the new level's
            // valuable.
            ExampleLevel next = ExampleLevel.Build();
            game.Run(1f);
            Assert.Equal("G — отправить жабу за предметом", game.Hud[2]);
            Assert.Equal(2, Object.FindObjectsByType<FrogPet>(FindObjectsSortMode.None).Length);
            game.Level.AimAt(next.Valuable.transform.position);
            game.Press(Key.G);
            Assert.Equal("Бежит за предметом", game.Status);
        }

        /// <summary>
        /// Changes one spawn condition at a time and runs a second after each: a disabled other
        /// player gets no frog, nor does an enabled one while SpawnForOtherPlayers is off.
        /// </summary>
        [Fact]
        public void FrogsComeAndGoWithThePlayersAndTheMainMenu()
        {
            using var game = new GameHost(level => level.OtherPlayer.spawned = false);
            int Frogs() => Object.FindObjectsByType<FrogPet>(FindObjectsSortMode.None).Length;
            Assert.Contains("Жаба создана для Аня (local=True, scene=Level)", game.Log);
            Assert.Equal(1, Frogs());

            game.Level.OtherPlayer.spawned = true;
            game.Level.OtherPlayer.isDisabled = true;
            game.Run(1f);
            Assert.Equal(1, Frogs());
            game.Level.OtherPlayer.isDisabled = false;
            // A static setting changed directly, not through the host's tuples, and switched back
            // to true before the test goes on.
            FrogConfig.SpawnForOtherPlayers.Value = false;
            game.Run(1f);
            Assert.Equal(1, Frogs());
            FrogConfig.SpawnForOtherPlayers.Value = true;
            game.Run(1f);
            Assert.Equal(2, Frogs());
            Assert.Contains("Жаба создана для Борис", game.Log);

            Object.Destroy(game.Level.OtherPlayer.gameObject);
            game.Run(1f);
            Assert.Equal(1, Frogs());

            RunManager run = game.Level.RunManager;
            Level play = run.levelCurrent;
            // Making the main menu the current level removes every frog and logs inMenu=True;
            // restoring the play level brings one frog back.
            run.levelCurrent = run.levelMainMenu;
            game.Run(1f);
            Assert.Equal(0, Frogs());
            Assert.Contains("inMenu=True", game.Log);
            run.levelCurrent = play;
            game.Run(1f);
            Assert.Equal(1, Frogs());
        }

        [Fact]
        public void FollowingWalksTheFloorBehindTheOwnerAndJumpsBackFromAfar()
        {
            using var game = new GameHost();
            // Before the first stroll, which comes 4 to 7 s after the frog arrives.
            game.Run(3f);
            Transform frog = game.Frog.transform;
            Assert.NotNull(frog.GetComponent<NavMeshAgent>());
            Assert.True(Flat(frog.position, Anchor) < 2.3f, frog.position.ToString());

            // (0, 0, -38) is about 32 m from the frog's spot, and it must be back within 1 m in
            // half a second, too short to walk that far.
            frog.position = new Vector3(0f, 0f, -38f);
            game.Run(0.5f);
            Assert.True(Flat(frog.position, Anchor) < 1f, frog.position.ToString());
        }

        [Fact]
        public void FollowingSteersByRaycastsWhereNoFloorIsBaked()
        {
            var ground = new Vector3(200f, 0f, 0f);
            using var game = new GameHost(level =>
            {
                // A 40 by 40 m slab at x = 200, centred 0.5 m down and 1 m thick, so its top is
                // level with the player's feet at y = 0.
                GameObject unbaked = GameObject.CreatePrimitive(PrimitiveType.Cube);
                unbaked.transform.position = ground + new Vector3(0f, -0.5f, 0f);
                unbaked.transform.localScale = new Vector3(40f, 1f, 40f);
                level.Player.transform.position = ground;
            });
            // Before the first stroll, which comes 4 to 7 s after the frog arrives.
            game.Run(3f);
            Transform frog = game.Frog.transform;
            // No agent is added here, yet the frog still reaches its spot and stands 0.02 m above
            // the slab's top.
            Assert.Null(frog.GetComponent<NavMeshAgent>());
            Assert.True(Flat(frog.position, ground + Anchor) < 2.3f, frog.position.ToString());
            Assert.Equal(0.02f, frog.position.y, 3);
        }

        [Fact]
        public void AnIdleFrogLooksAtItsOwner()
        {
            // 8 m behind the owner the frog never strolls; the monster stands beyond the owner, so
            // seven looks in ten, at the owner or at it, face +z.
            var owner = new Vector3(20f, 0f, 0f);
            // Follow distance 8 and sideways offset 0 put the frog's spot at (20, 0, -8), so both
            // the owner and the monster lie along +z from it.
            using var game = new GameHost(level =>
            {
                level.Player.transform.position = owner;
                level.Monster.transform.position = owner + new Vector3(0f, 0f, 5f);
            }, ("3. Поведение", "Дистанция следования", "8"), ("3. Поведение", "Смещение вбок", "0"));
            game.Run(3f);
            Transform frog = game.Frog.transform;
            Assert.True(Flat(frog.position, owner + new Vector3(0f, 0f, -8f)) < 2.2f, frog.position.ToString());

            int facing = 0;
            for (int i = 0; i < 200; i++)
            {
                game.Run(0.1f);
                // eulerAngles.y comes back in 0..360, so facing +z within 10 degrees means below
                // 10 or above 350; a yaw of 355 counts.
                float yaw = frog.eulerAngles.y;
                facing += yaw < 10f || yaw > 350f ? 1 : 0;
            }
            // At least 100 of 200 samples, one every 0.1 s, must face +z, which leaves slack below
            // the expected seven in ten.
            Assert.InRange(facing, 100, 200);
        }

        [Fact]
        public void CommandKeyFetchesTheValuableToExtractionAndThePlainItemToTheOwner()
        {
            using var game = new GameHost();
            PhysGrabObject valuable = game.Level.Valuable;
            game.Command(valuable);
            Assert.True(game.RunUntilSeen("Жаба доставила Vase!", 40f));
            Assert.True(game.Saw("Жаба побежала за Vase!"));
            Assert.True(game.Saw("Жаба схватила Vase и понесла к точке сдачи."));
            // Delivery counts within 3.6 m of the extraction area, and the valuable is left
            // non-kinematic with its collider on.
            Assert.True(Flat(valuable.transform.position, game.Level.Extraction.extractionArea.transform.position) < 3.6f);
            Assert.False(valuable.rb.isKinematic);
            Assert.True(valuable.GetComponent<Collider>().enabled);

            game.Command(game.Level.Item);
            Assert.True(game.RunUntilSeen("Жаба принесла Flashlight тебе!", 40f));
            Assert.True(Flat(game.Level.Item.transform.position, game.Level.Player.transform.position) < 1f);
        }

        [Fact]
        public void CommandKeyWithNothingToFetchSaysSoAndAgainDuringACarryRecallsTheFrog()
        {
            // With the plain item destroyed and the valuable at (3, 0.3, 14), aiming 1 m above the
            // camera finds nothing, and R shows the HUD message that no valuable is seen.
            using var game = new GameHost(level =>
            {
                Object.Destroy(level.Item.gameObject);
                level.Valuable.transform.position = new Vector3(3f, 0.3f, 14f);
            });
            game.Level.AimAt(game.Level.Camera.transform.position + Vector3.up);
            game.Press(Key.R);
            Assert.Contains("Жаба не видит ценный предмет. Наведись на него или подойди ближе.", game.Hud);

            PhysGrabObject valuable = game.Level.Valuable;
            game.Command(valuable);
            Assert.True(game.RunUntilSeen("Жаба схватила Vase", 20f));
            game.Run(1f);
            // A second R during a carry recalls the frog: it drops the load within 1 m of itself,
            // with physics restored, and returns to following.
            game.Press(Key.R);
            Assert.Contains("Жаба вернулась и бросила Vase.", game.Hud);
            Assert.StartsWith("Следует за тобой", game.Status);
            Assert.False(valuable.rb.isKinematic);
            Assert.True(valuable.GetComponent<Collider>().enabled);
            Assert.True(Flat(valuable.transform.position, game.Frog.transform.position) < 1f);
        }

        [Fact]
        public void RotateKeyTurnsTheLoadAQuarterAboutTheVertical()
        {
            using var game = new GameHost();
            Transform item = game.Level.Valuable.transform;
            game.Command(game.Level.Valuable);
            Assert.True(game.RunUntilSeen("Жаба схватила Vase", 20f));
            game.Run(0.5f);
            // Relative yaw of the load to the frog in -180..180; adding 540 keeps the sum positive
            // before the modulo. Item 95 and frog 5 give (90 + 540) % 360 - 180 = 90, and item 5
            // with frog 355 gives 10.
            float Turn() => (item.eulerAngles.y - game.Frog.transform.eulerAngles.y + 540f) % 360f - 180f;
            Assert.InRange(Turn(), -10f, 10f);

            game.Press(Key.T);
            game.Run(1f);
            Assert.True(game.Saw("Жаба повернула Vase."));
            Assert.InRange(Turn(), 80f, 100f);
        }

        [Fact]
        public void BreakTakesItsShareOffTheValueAndSaysHowMuch()
        {
            using var game = new GameHost(null, ("4. Баланс", "Шанс разбить (база)", "1"), ("4. Баланс", "Шанс разбить (максимум)", "1"));
            game.Command(game.Level.Valuable);
            Assert.True(game.RunUntilSeen("Жаба разбила Vase!", 30f));
            float value = game.Level.Valuable.valuableObject.dollarValueCurrent;
            // A break keeps 45 to 70 percent of the 800 value, and the message reports the loss
            // cut to whole dollars: a value of 560.7 gives (int)239.3, so $239.
            Assert.InRange(value, 800f * 0.45f, 800f * 0.70f);
            Assert.True(game.Saw($"Жаба разбила Vase! Потеряно ${(int)(800f - value)}"));
        }

        [Fact]
        public void DropLeavesTheLoadOnTheFloorWhereTheFrogStumbled()
        {
            using var game = new GameHost(null, ("4. Баланс", "Шанс уронить предмет", "1"));
            PhysGrabObject valuable = game.Level.Valuable;
            game.Command(valuable);
            Assert.True(game.RunUntilSeen("Жаба споткнулась и уронила Vase!", 30f));
            Assert.False(valuable.rb.isKinematic);
            Assert.True(valuable.GetComponent<Collider>().enabled);
            Assert.True(Flat(valuable.transform.position, game.Frog.transform.position) < 1f);
            // The load lies by the frog but beyond the 3.6 m delivery distance from extraction,
            // and a drop, unlike a break, leaves its value at 800.
            Assert.True(Flat(valuable.transform.position, game.Level.Extraction.transform.position) > 3.6f);
            Assert.Equal(800f, valuable.valuableObject.dollarValueCurrent);
        }

        [Fact]
        public void AFrogThatCannotGetPastAWallGivesUpAfterThreeRounds()
        {
            using var game = new GameHost(level =>
            {
                GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
                wall.transform.position = new Vector3(0f, 1f, 20f);
                wall.transform.localScale = new Vector3(80f, 2f, 0.5f);
            });
            game.Command(game.Level.Valuable);
            Assert.True(game.RunUntilSeen("Жаба не смогла пройти и бросила груз. (Vase)", 40f));
            Assert.True(game.Saw("Жаба ищет обход..."));
            // The load is left between z = 15 and the wall at z = 20, and free for physics again.
            Assert.InRange(game.Level.Valuable.transform.position.z, 15f, 20f);
            Assert.False(game.Level.Valuable.rb.isKinematic);
        }

        [Fact]
        public void AMonsterCloseByMakesACarryingFrogDropTheLoadAndRunToItsOwner()
        {
            using var game = new GameHost();
            game.Command(game.Level.Valuable);
            Assert.True(game.RunUntilSeen("Жаба схватила Vase", 20f));
            Transform frog = game.Frog.transform;
            Transform monster = game.Level.Monster.transform;
            // The monster keeps pace with the frog, 3 m to its side.
            Assert.True(game.RunUntil(() =>
            {
                // Set again on every check so the monster stays 3 m beside the moving frog;
                // RunUntil stops once the drop-and-flee message is seen or 5 s pass.
                monster.position = frog.position + new Vector3(3f, 0f, 0f);
                return game.Saw("Монстр рядом! Жаба бросила Vase и убежала.");
            }, 5f));
            Assert.False(game.Level.Valuable.rb.isKinematic);
            float before = Flat(frog.position, game.Level.Player.transform.position);
            game.Run(1f);
            Assert.True(game.Saw("Убегает с грузом!"));
            Assert.True(Flat(frog.position, game.Level.Player.transform.position) < before - 3f);
        }

        [Fact]
        public void AFreeFrogDistractsAMonsterInRangeKnocksItDownAndComesBackOnTheKey()
        {
            // The monster is placed at (2, 0, 4), near the owner at the origin, and a distract
            // chance of 1 makes the free frog lure it.
            using var game = new GameHost(level => level.Monster.transform.position = new Vector3(2f, 0f, 4f),
                ("5. Характер", "Шанс отвлечь монстра", "1"));
            Enemy monster = game.Level.Monster;
            Assert.True(game.RunUntilSeen("Жаба отвлекает монстра на себя!", 20f));
            // The lure shows as investigatePoint being set on the monster.
            Assert.True(game.RunUntil(() => monster.investigatePoint != null, 2f));
            // Called by the frog, the monster comes to it.
            monster.transform.position = monster.investigatePoint.Value;
            Assert.True(game.RunUntilSeen("Жаба сбила Shadow с ног!", 3f));
            // Knocked down means frozenUntil lies ahead of the current game time.
            Assert.True(monster.frozenUntil > Time.time);

            game.Press(Key.R);
            Assert.Contains("Жаба вернулась к хозяину.", game.Hud);
            Assert.Equal("R — отправить жабу за предметом", game.Hud[2]);
        }

        [Fact]
        public void ADownedOwnerMakesTheFrogDropItsLoadAndSitByThem()
        {
            using var game = new GameHost();
            game.Command(game.Level.Valuable);
            Assert.True(game.RunUntilSeen("Жаба схватила Vase", 20f));
            // Health 0 marks the owner down; within 0.1 s the frog drops its load by the body,
            // non-kinematic again.
            game.Level.Player.playerHealth.health = 0;
            game.Run(0.1f);
            Assert.True(game.Saw("Жаба бросила груз у тела хозяина. (Vase)"));
            Assert.False(game.Level.Valuable.rb.isKinematic);

            game.Run(8f);
            Assert.True(Flat(game.Frog.transform.position, game.Level.Player.transform.position) <= 2.2f);
            Assert.Equal("Сидит у тела хозяина...", game.Status);
            // The child named Visual sits lowered to y = -0.04.
            Transform visual = game.Frog.GetComponentsInChildren<Transform>(true).Single(t => t.name == "Visual");
            Assert.Equal(-0.04f, visual.localPosition.y, 3);

            game.Level.Player.playerHealth.health = 100;
            game.Run(0.5f);
            Assert.Contains(game.Status, new[] { "Следует за тобой", "Гуляет рядом" });
        }

        [Fact]
        public void HudShowsThePanelAndAMessageThatFadesAndNothingWhenOff()
        {
            using (var game = new GameHost())
            {
                game.Run(1f);
                // Title, status, key prompt and the arrival message, which is the only line that
                // goes away.
                Assert.Equal(new[] { "ЖАБА-КУРЬЕР", "Следует за тобой", "R — отправить жабу за предметом", "Жаба-курьер прибыла! R — отправить её за предметом." }, game.Hud);
                Assert.Equal(976f, GUI.screen[0].rect.y);
                Assert.Equal(1f, GUI.screen.Last().color.a);
                // Timed by Time.unscaledTime: the message's alpha starts at 1, is near half by 3.9
                // s, and the message is gone by 4.6 s.
                game.RunUntil(() => Time.unscaledTime >= 3.9f, 5f);
                Assert.InRange(GUI.screen.Last().color.a, 0.4f, 0.6f);
                game.RunUntil(() => Time.unscaledTime >= 4.6f, 5f);
                Assert.Equal(3, game.Hud.Count);
            }
            using (var game = new GameHost(null, ("2. Жаба", "Показывать подсказку", "false")))
            {
                game.Run(1f);
                Assert.Empty(GUI.screen);
            }
        }

        [Fact]
        public void ACommandCroaksWithTheSynthesizedClipAndNothingWhenSoundsAreOff()
        {
            using (var game = new GameHost())
            {
                game.Command(game.Level.Valuable);
                AudioClip croak = game.Frog.GetComponent<AudioSource>().playedClips.Single();
                // 6615 samples at 22050 a second make a clip of 0.3 s.
                Assert.Equal(22050, croak.frequency);
                Assert.Equal(6615, croak.samples);
                var data = new float[croak.samples];
                croak.GetData(data, 0);
                // A peak above 0.1 shows the clip holds sound, not silence.
                Assert.True(data.Max(Math.Abs) > 0.1f);
            }
            using (var game = new GameHost(null, ("2. Жаба", "Звуки жабы", "false")))
            {
                game.Command(game.Level.Valuable);
                Assert.Equal("Бежит за предметом", game.Status);
                Assert.Empty(game.Frog.GetComponent<AudioSource>().playedClips);
            }
        }

        [Fact]
        public void TheFrogIsBuiltFromTheEmbeddedModel()
        {
            using var game = new GameHost();
            FrogPet frog = game.Frog;
            MeshFilter part = frog.GetComponentsInChildren<MeshFilter>(true).Single();
            Assert.Equal("Placeholder_0", part.name);
            // 24 vertices, four for each face of a box.
            Assert.Equal(24, part.sharedMesh.vertices.Length);
            Transform carry = frog.GetComponentsInChildren<Transform>(true).Single(t => t.name == "CarryPoint");
            // 82% of the box's 0.7 m height, 0.3 m behind its centre.
            Assert.Equal(0.574f, carry.localPosition.y, 3);
            Assert.Equal(-0.3f, carry.localPosition.z, 3);
        }
    }
}
