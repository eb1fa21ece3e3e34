/*
 * Reads and writes game fields and calls game methods by name through reflection, so the plugin
 * still runs when a game build lacks some of them. Ref looks up each member by walking the type's
 * base chain, caches every lookup, including misses, per type and name, and logs a warning the
 * first time a member is not found. PlayerInfo, Valuables and ExtractionPoints build on Ref and
 * fall back to Photon view data, zero or null when a field is absent.
 */
using BepInEx;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace FrogCourier
{
    internal static class Ref
    {
        /// <summary>
        /// Keyed by "FullName|name". Null results are stored too, so a missing field is searched
        /// for and warned about only once per type.
        /// </summary>
        private static readonly Dictionary<string, FieldInfo> Fields = new Dictionary<string, FieldInfo>();
        private static readonly Dictionary<string, MethodInfo> Methods = new Dictionary<string, MethodInfo>();

        internal static bool HasField(Type type, string name) { return Field(type, name) != null; }
        /// <summary>
        /// Returns default(T) for a null target, a missing field or a value that is not a T. A
        /// boxed int read as float gives 0, because the "is" check does not convert numeric types.
        /// </summary>
        internal static T Get<T>(object target, string name)
        {
            if (target == null) return default(T);
            FieldInfo f = Field(target.GetType(), name);
            if (f == null) return default(T);
            object value = f.GetValue(target);
            return value is T ? (T)value : default(T);
        }

        /// <summary>
        /// Returns false instead of throwing. A failed SetValue, such as one with a type mismatch,
        /// is logged with its message.
        /// </summary>
        internal static bool Set(object target, string name, object value)
        {
            if (target == null) return false;
            FieldInfo f = Field(target.GetType(), name);
            if (f == null) return false;
            try { f.SetValue(target, value); return true; }
            catch (Exception ex) { FrogCourierPlugin.Log.LogWarning("Не удалось записать " + name + ": " + ex.Message); return false; }
        }

        /// <summary>
        /// A null args array counts as zero arguments. Exceptions from the invoked method are
        /// caught, logged and reported as false.
        /// </summary>
        internal static bool TryInvoke(object target, string name, params object[] args)
        {
            if (target == null) return false;
            MethodInfo method = Method(target.GetType(), name, args == null ? 0 : args.Length);
            if (method == null) return false;
            try { method.Invoke(target, args); return true; }
            catch (Exception ex) { FrogCourierPlugin.Log.LogWarning("Не удалось вызвать " + name + ": " + ex.Message); return false; }
        }

        private static FieldInfo Field(Type type, string name)
        {
            string key = type.FullName + "|" + name;
            FieldInfo cached;
            if (Fields.TryGetValue(key, out cached)) return cached;

            FieldInfo result = null;
            // Stops at the first declaring type found, since GetField on a derived type does not
            // return private fields declared in its base classes.
            for (Type t = type; t != null && result == null; t = t.BaseType)
                result = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            Fields[key] = result;
            if (result == null) FrogCourierPlugin.Log.LogWarning("Поле не найдено: " + type.Name + "." + name);
            return result;
        }

        private static MethodInfo Method(Type type, string name, int argumentCount)
        {
            string key = type.FullName + "|" + name + "|" + argumentCount;
            MethodInfo cached;
            if (Methods.TryGetValue(key, out cached)) return cached;

            MethodInfo result = null;
            for (Type t = type; t != null && result == null; t = t.BaseType)
            {
                MethodInfo[] found = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                foreach (MethodInfo m in found)
                {
                    // Only the name and parameter count are matched, so among overloads with equal
                    // counts the first one GetMethods returns wins, whatever its parameter types.
                    if (m.Name != name || m.GetParameters().Length != argumentCount) continue;
                    result = m;
                    break;
                }
            }
            Methods[key] = result;
            if (result == null) FrogCourierPlugin.Log.LogWarning("Метод не найден: " + type.Name + "." + name);
            return result;
        }
    }

    // Некоторым версиям поля PlayerAvatar.spawned/isDisabled не существует.
    internal static class PlayerInfo
    {
        internal static bool IsLocal(PlayerAvatar player)
        {
            if (player == null) return false;
            // The isLocal field decides when the type has it. Only without that field does Photon
            // view ownership decide.
            if (Ref.HasField(typeof(PlayerAvatar), "isLocal")) return Ref.Get<bool>(player, "isLocal");
            PhotonView view = player.photonView;
            return view != null && view.IsMine;
        }

        internal static string Name(PlayerAvatar player)
        {
            if (player == null) return "игрок";
            string name = Ref.Get<string>(player, "playerName");
            if (!string.IsNullOrEmpty(name)) return name;
            PhotonView view = player.photonView;
            return view != null && view.Owner != null ? view.Owner.NickName : "игрок";
        }

        internal static bool IsSpawned(PlayerAvatar player)
        {
            if (player == null) return false;
            // Treated as spawned when the field does not exist.
            return !Ref.HasField(typeof(PlayerAvatar), "spawned") || Ref.Get<bool>(player, "spawned");
        }

        internal static bool IsDisabled(PlayerAvatar player)
        {
            if (player == null) return true;
            // A null player counts as disabled, while a missing field counts as not disabled.
            return Ref.HasField(typeof(PlayerAvatar), "isDisabled") && Ref.Get<bool>(player, "isDisabled");
        }

        internal static bool IsDown(PlayerAvatar player)
        {
            if (player == null) return false;
            PlayerHealth health = player.playerHealth;
            // A missing or non-int health field reads as 0 and so counts as down. A missing
            // PlayerHealth does not count as down.
            return health != null && Ref.Get<int>(health, "health") <= 0;
        }
    }

    internal static class Valuables
    {
        internal static ValuableObject Of(PhysGrabObject physGrabObject)
        {
            return physGrabObject == null ? null : Ref.Get<ValuableObject>(physGrabObject, "valuableObject");
        }

        internal static float Value(ValuableObject valuable)
        {
            // Negative or missing values become 0.
            return valuable == null ? 0f : Mathf.Max(0f, Ref.Get<float>(valuable, "dollarValueCurrent"));
        }

        internal static void SetValue(ValuableObject valuable, float value)
        {
            if (valuable == null) return;
            // Clamped at zero before writing, so -50 is stored as 0.
            Ref.Set(valuable, "dollarValueCurrent", Mathf.Max(0f, value));
        }

        internal static void Break(PhysGrabObjectImpactDetector detector, float loss, Vector3 point)
        {
            if (detector == null) return;
            // Tries a four-argument Break(loss, point, 1, false) first. If none exists or the call
            // fails, BreakMedium runs instead and loss is not used.
            if (Ref.TryInvoke(detector, "Break", loss, point, 1, false)) return;
            detector.BreakMedium(point, false);
        }
    }

    internal static class ExtractionPoints
    {
        internal static ExtractionPoint Current()
        {
            RoundDirector director = RoundDirector.instance;
            // Null when there is no RoundDirector instance or the field is missing.
            return director == null ? null : Ref.Get<ExtractionPoint>(director, "extractionPointCurrent");
        }

        internal static List<ExtractionPoint> All()
        {
            RoundDirector director = RoundDirector.instance;
            return director == null ? null : Ref.Get<List<ExtractionPoint>>(director, "extractionPointList");
        }
    }
}
