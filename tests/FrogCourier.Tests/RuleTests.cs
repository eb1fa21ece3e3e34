/*
 * Drives the frog's command handling through GameHost and checks the reported Status, HUD and log.
 * The first test covers which configured key names bind the command and which input states block
 * it. The second covers valuables the frog refuses. The third covers how Ref falls back when
 * reflection finds no member or finds a value of another type. Each case undoes its change before
 * the next, so every assertion starts from the same state.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

namespace FrogCourier.Tests
{
    /// <summary>The rules and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        private const string Follows = "Следует за тобой";
        private const string Fetches = "Бежит за предметом";

        [Fact]
        public void CommandKeyNamesAndTheStatesThatIgnoreIt()
        {
            // Only the name matching the pressed key R switches the frog to Fetches; "None" and
            // the key name "g" leave it on Follows.
            foreach (var (name, pressed, expected) in new[] { ("Жаба", Key.R, Fetches), ("None", Key.R, Follows), ("g", Key.R, Follows) })
            {
                // A fresh host per case keeps one case's key binding from carrying into the next.
                using var game = new GameHost(null, ("1. Управление", "Кнопка", name));
                game.Level.AimAt(game.Level.Valuable.transform.position);
                game.Press(pressed);
                Assert.Equal(expected, game.Status);
            }

            using (var game = new GameHost())
            {
                // Each guard, when on, should make the command be ignored: active text input last
                // frame, a free visible cursor, or disabled input.
                var guards = new Action<bool>[]
                {
                    on => InputManager.instance.textInputsActivePrevFrame = on,
                    on =>
                    {
                        Cursor.lockState = on ? CursorLockMode.None : CursorLockMode.Locked;
                        Cursor.visible = on;
                    },
                    on => GameDirector.instance.DisableInput = on
                };
                foreach (Action<bool> guard in guards)
                {
                    guard(true);
                    game.Command(game.Level.Valuable);
                    Assert.Equal(Follows, game.Status);
                    // Switching the guard off keeps only one guard active at a time; the final
                    // command proves that none is left blocking.
                    guard(false);
                }
                game.Command(game.Level.Valuable);
                Assert.Equal(Fetches, game.Status);
            }
        }

        [Fact]
        public void ItemsTheFrogNeverFetches()
        {
            // With the level item destroyed, the valuable is the only object the command can
            // target.
            using var game = new GameHost(level => Object.Destroy(level.Item.gameObject));
            PhysGrabObject valuable = game.Level.Valuable;
            // The last case moves the valuable from z 12 to z 28, 16 units further away, so it is
            // out of the frog's sight.
            var cases = new (Action Make, Action Undo)[]
            {
                (() => valuable.isPlayer = true, () => valuable.isPlayer = false),
                (() => valuable.isEnemy = true, () => valuable.isEnemy = false),
                (() => valuable.isCart = true, () => valuable.isCart = false),
                (() => valuable.hasHinge = true, () => valuable.hasHinge = false),
                (() => valuable.gameObject.AddComponent<StaticGrabObject>(), () => Object.Destroy(valuable.GetComponent<StaticGrabObject>())),
                (() => valuable.playerGrabbing.Add(game.Level.OtherPlayer), () => valuable.playerGrabbing.Clear()),
                (() => valuable.transform.position = new Vector3(4f, 0.3f, 28f), () => valuable.transform.position = new Vector3(3f, 0.3f, 12f))
            };
            foreach (var (make, undo) in cases)
            {
                make();
                game.Command(valuable);
                Assert.Equal(Follows, game.Status);
                Assert.Contains("Жаба не видит ценный предмет. Наведись на него или подойди ближе.", game.Hud);
                undo();
                // Unity's Destroy takes effect at frame end, so running 0.1 s lets the removed
                // component vanish before the next case.
                game.Run(0.1f);
            }
            game.Command(valuable);
            Assert.Equal(Fetches, game.Status);
        }

        [Fact]
        public void RefGivesDefaultsForMissingMembersAndFieldsOfAnotherType()
        {
            using var game = new GameHost();
            PlayerAvatar player = game.Level.Player;
            // The lookup is made twice, but the log must hold the not-found message once.
            Assert.Equal(0, Ref.Get<int>(player, "missingField"));
            Assert.Equal(0, Ref.Get<int>(player, "missingField"));
            Assert.Single(Regex.Matches(game.Log, "Поле не найдено: PlayerAvatar.missingField"));
            // health exists as an int, so reading it as float yields the default 0f.
            Assert.Equal(0f, Ref.Get<float>(player.playerHealth, "health"));

            // A string cannot be written to the int field, so Set returns false, logs the failure
            // and leaves health at 100.
            Assert.False(Ref.Set(player.playerHealth, "health", "много"));
            Assert.Contains("Не удалось записать health", game.Log);
            Assert.Equal(100, player.playerHealth.health);
            Assert.False(Ref.TryInvoke(player, "MissingMethod"));
            Assert.Contains("Метод не найден: PlayerAvatar.MissingMethod", game.Log);
        }
    }
}
