/*
 * Patches the projectile-burst attack so that the multi-line fishing system can take over a cast,
 * and otherwise wraps the normal burst in a disposable bait-return setup that a Harmony finalizer
 * releases. The compatibility class finds another BepInEx plugin by GUID and binds delegates to
 * its UI-state getters, its free-cast check and its static ammo field. Before trusting those, it
 * checks with Mono.Cecil that a set of that plugin's method bodies match expected SHA-256
 * fingerprints. Initialize runs lazily from most entry points and caches its outcome in static
 * flags, and any later exception turns a readiness flag off and logs one warning per category.
 * Reset clears all of this so that the next call starts the discovery again.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace TrollingFishing
{
    /// <summary>
    /// Harmony patch on Attack.FireProjectileBurst; the prefix hands its IDisposable to the
    /// finalizer through Harmony's __state parameter.
    /// </summary>
    [HarmonyPatch(typeof(Attack), "FireProjectileBurst")]
    internal static class AttackFireProjectileBurstMultiLineFishingPatch
    {
        /// <summary>
        /// When the plugin with this GUID also prefixes FireProjectileBurst, Harmony orders this
        /// prefix after that plugin's prefix.
        /// </summary>
        [HarmonyAfter("treextr.pathofvalheiman")]
        private static bool Prefix(Attack __instance, out IDisposable __state)
        {
            // __state is an out parameter, so it must be assigned on every path; null tells the
            // finalizer there is nothing to release.
            __state = null;
            // When the multi-line system has handled the burst itself, returning false skips the
            // original method, and the finalizer still runs with a null state.
            if (MultiLineFishingSystem.TryHandleFireProjectileBurst(__instance))
            {
                return false;
            }

            // Whatever this returns stays alive while the original runs and is disposed by the
            // finalizer, whether the original returns or throws.
            __state = FishingOverrideSystem.BeginAttackBaitReturnSourceSetup(__instance);
            return true;
        }

        /// <summary>
        /// Harmony runs the finalizer after the original in both success and failure; returning
        /// __exception passes any exception on unchanged, and returning null would swallow it.
        /// </summary>
        private static Exception Finalizer(Exception __exception, IDisposable __state)
        {
            __state?.Dispose();
            return __exception;
        }
    }

    internal static class PathOfValheimanCompatibility
    {
        /// <summary>
        /// Used both to look the plugin up in the Chainloader and to recognise that plugin's own
        /// Harmony patches by owner.
        /// </summary>
        internal const string PluginGuid = "treextr.pathofvalheiman";
        internal const string FreeBaitKey = "pt.freebait";
        /// <summary>
        /// Runtime type name; nested patch classes are reached by appending "+Name".
        /// </summary>
        private const string FisherType = "PassiveTree.CraftFisher";

        /// <summary>
        /// Set before any lookup, so discovery runs at most once until Reset.
        /// </summary>
        private static bool _initialized;
        /// <summary>
        /// True only when the plugin is loaded; when it is false, callers treat the integration as
        /// not needed rather than as broken.
        /// </summary>
        private static bool _present;
        /// <summary>
        /// True only after the contract check, the delegate binding and every patch registration
        /// have all succeeded, and turned off by the first later exception.
        /// </summary>
        private static bool _nativeReady;
        private static bool _uiReady;
        /// <summary>
        /// One-shot latches so that each warning category is logged at most once between Resets.
        /// </summary>
        private static bool _nativeWarning;
        private static bool _uiWarning;
        private static Func<ItemDrop.ItemData, bool> _castsFree;
        /// <summary>
        /// Accessor that reads the current value of the plugin's static Native Bait item on every
        /// call.
        /// </summary>
        private static AccessTools.FieldRef<ItemDrop.ItemData> _nativeAmmo;
        private static Func<bool> _trashActive;
        private static Func<bool> _trashPopup;
        private static Func<bool> _lootFilterOpen;
        /// <summary>
        /// Filled by Initialize with target/patch pairs and consumed by ValidateNativeBaitPatches.
        /// </summary>
        private static readonly List<RequiredPatch> RequiredPatches = new List<RequiredPatch>();
        /// <summary>
        /// Runtime methods for every fingerprinted entry; ValidateNativeBaitPatches requires that
        /// none of them carries a Harmony patch.
        /// </summary>
        private static readonly List<MethodInfo> ContractMethods = new List<MethodInfo>();
        /// <summary>
        /// Keys are "Type::Method" in Cecil form, with '/' separating nested types; values are the
        /// uppercase hex SHA-256 that Fingerprint must produce. Each method name must be unique
        /// within its type, because the lookups use Single.
        /// </summary>
        private static readonly Dictionary<string, string> NativeContract = new Dictionary<string, string>
        {
            ["PassiveTree.CraftFisher::get_S"] = "0EF80F29F6654F5D744DE08EAF427C2C065DA450A2192E70380C2C2E2FA43C96",
            ["PassiveTree.CraftFisher::Has"] = "920B7205BC460BA6D3C3633C27D29C0A7B917B9B2C47DF952AFDECAAC2CC0A06",
            ["PassiveTree.CraftFisher::BaitOf"] = "1F25C392D5683F000658083281A7106A49AAB0451FED12B30FCA4C0C02CE1012",
            ["PassiveTree.CraftFisher::NoBait"] = "A492571ACCC6DB9791B7943DBFD673C2D36FEDA199FB99ACAD3460E4084EF5BE",
            ["PassiveTree.CraftFisher::CastsFree"] = "2D977822E76C19F910D960EA998110F0FAD8D372B9D238CBF2EB1078BC7B8560",
            ["PassiveTree.CraftFisher::NativeFor"] = "8DE345CC13875707C6E3D6D2430D99B836203B509155F779A0249A678F4E808C",
            ["PassiveTree.CraftFisher::CastBait"] = "7F0E5D0FF66D2B4912A6CA0EAC087BBA024CBFE1F8135C8730AA05B446EADBCF",
            ["PassiveTree.CraftFisher::OwnBaitChance"] = "D11FEA882BE5E40C1B78A1A076F0303BE14BDCF41E16F0837EA5001CE91E55A2",
            ["PassiveTree.CraftFisher::Free"] = "6EE3AD64D74C41E59DDFBD5FF92A2D04613B0B85F274260E6C05CDC2C0CB68D2",
            ["PassiveTree.CraftFisher/Attack_HaveAmmo::Prefix"] = "63E789937DBA6998AE0371BF37419F32532B9C83DBF44AF4ADBB439C964F3711",
            ["PassiveTree.CraftFisher/Attack_EquipAmmo::Prefix"] = "821259E34E5FD705835DDFFF3114E6E1D2B0B9528C1EAE951568A41F2812E93F",
            ["PassiveTree.CraftFisher/Attack_UseAmmo::Prefix"] = "66BD4E6BFDD5CE29A6CFC3B43353A457CFD3A74037469A798420DA06956A2E75",
            ["PassiveTree.CraftFisher/Float_Setup::Postfix"] = "13FFD795B8BDBD05A919078F3D044A7BCB339B745201BCD68D575849DBB44FD7",
            ["PassiveTree.CraftFisher/Fish_TestBate::Prefix"] = "35B0D6B48414812F610E1F1C85629C33D883CCB9073AED69D5530489B6A517BA",
            ["PassiveTree.CraftFisher/Float_ReturnBait::Prefix"] = "2C020FDA0AF20DFC81BA00FD0E0EBFEDED58DDADE22971CDEE3A221455DC53D5",
            ["PassiveTree.Fishing/FishingFloat_SetCatch::Prefix"] = "5C5858E57F9CDF05D9442F6A3C71EFF12C079D3E9C1424F74E6C930EE172E0F2",
            ["PassiveTree.Fishing/FishingFloat_SetCatch::Postfix"] = "A785E3050A364EA8F94860D6A7B37EF65D7340C0D900864B4C9DA08CC1413FC3"
        };

        /// <summary>
        /// The UI binding and the native binding sit in separate try blocks, so a failure in one
        /// leaves the other usable.
        /// </summary>
        internal static void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(PluginGuid, out PluginInfo info))
            {
                return;
            }
            _present = true;
            // The assembly comes from the live plugin instance, which may be null even when the
            // plugin is listed.
            Assembly assembly = info.Instance?.GetType().Assembly;
            if (assembly == null)
            {
                WarnNative("the plugin instance is unavailable");
                WarnUi("the plugin instance is unavailable");
                return;
            }

            try
            {
                // Each getter must be a static bool property; a missing type or a wrong signature
                // throws, and only the UI part is disabled.
                _trashActive = BindBoolGetter(assembly, "PassiveTree.UI.TrashMode", "Active");
                _trashPopup = BindBoolGetter(assembly, "PassiveTree.UI.TrashMode", "PopupOpen");
                _lootFilterOpen = BindBoolGetter(assembly, "PassiveTree.UI.LootFilterWindow", "IsOpen");
                _uiReady = true;
            }
            catch (Exception exception)
            {
                WarnUi(exception.GetBaseException().Message);
            }

            try
            {
                // The method bodies are verified first, so no delegate or field accessor is bound
                // to code that has not matched its fingerprint.
                VerifyNativeContract(assembly);
                Type fisher = assembly.GetType(FisherType, true);
                MethodInfo castsFree = RequireMethod(fisher, "CastsFree", typeof(bool), typeof(ItemDrop.ItemData));
                _castsFree = (Func<ItemDrop.ItemData, bool>)Delegate.CreateDelegate(typeof(Func<ItemDrop.ItemData, bool>), castsFree);
                FieldInfo field = fisher.GetField("native", BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.NonPublic) ??
                    throw new MissingFieldException(FisherType, "native");
                // Rejects a field that has been retyped or made non-static, because the accessor
                // below assumes a static ItemData.
                if (field.FieldType != typeof(ItemDrop.ItemData) || !field.IsStatic)
                {
                    throw new InvalidOperationException("the Native Bait item field has changed");
                }
                _nativeAmmo = AccessTools.StaticFieldRefAccess<ItemDrop.ItemData>(field);

                // Each entry records a game method, the plugin's patch method expected on it, and
                // whether that method is a postfix. SetCatch appears twice so that both its prefix
                // and its postfix are required.
                AddRequiredPatch(assembly, typeof(Attack), "HaveAmmo", new[] { typeof(Humanoid), typeof(ItemDrop.ItemData) }, FisherType + "+Attack_HaveAmmo", false);
                AddRequiredPatch(assembly, typeof(Attack), "EquipAmmoItem", new[] { typeof(Humanoid), typeof(ItemDrop.ItemData) }, FisherType + "+Attack_EquipAmmo", false);
                AddRequiredPatch(assembly, typeof(Attack), "UseAmmo", new[] { typeof(ItemDrop.ItemData).MakeByRefType() }, FisherType + "+Attack_UseAmmo", false);
                AddRequiredPatch(assembly, typeof(FishingFloat), "Setup", new[] { typeof(Character), typeof(Vector3), typeof(float), typeof(HitData), typeof(ItemDrop.ItemData), typeof(ItemDrop.ItemData) }, FisherType + "+Float_Setup", true);
                AddRequiredPatch(assembly, typeof(Fish), "TestBate", new[] { typeof(FishingFloat) }, FisherType + "+Fish_TestBate", false);
                AddRequiredPatch(assembly, typeof(FishingFloat), "ReturnBait", Type.EmptyTypes, FisherType + "+Float_ReturnBait", false);
                AddRequiredPatch(assembly, typeof(FishingFloat), "SetCatch", new[] { typeof(Fish) }, "PassiveTree.Fishing+FishingFloat_SetCatch", false);
                AddRequiredPatch(assembly, typeof(FishingFloat), "SetCatch", new[] { typeof(Fish) }, "PassiveTree.Fishing+FishingFloat_SetCatch", true);
                // Reached only when every step above has completed without throwing.
                _nativeReady = true;
            }
            catch (Exception exception)
            {
                _nativeReady = false;
                WarnNative(exception.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Returns everything to the pre-Initialize state, including the warning latches, so the
        /// next entry point rediscovers and re-verifies the plugin.
        /// </summary>
        internal static void Reset()
        {
            _initialized = _present = _nativeReady = _uiReady = _nativeWarning = _uiWarning = false;
            _castsFree = null;
            _nativeAmmo = null;
            _trashActive = null;
            _trashPopup = null;
            _lootFilterOpen = null;
            RequiredPatches.Clear();
            ContractMethods.Clear();
        }

        /// <summary>
        /// False when the plugin is absent. True when the plugin is present but its UI state cannot
        /// be read, or when trash mode, its popup or the loot-filter window is active.
        /// </summary>
        internal static bool ShouldYieldInventoryInput
        {
            get
            {
                Initialize();
                if (!_present)
                {
                    return false;
                }
                if (!_uiReady)
                {
                    return true;
                }
                try
                {
                    return _trashActive() || _trashPopup() || _lootFilterOpen();
                }
                catch (Exception exception)
                {
                    // A getter that throws disables UI reading until Reset, and input is yielded
                    // from then on.
                    _uiReady = false;
                    WarnUi(exception.GetBaseException().Message);
                    return true;
                }
            }
        }

        /// <summary>
        /// The return value says whether the answer is known, and free carries the answer. The
        /// result is true with free false when the plugin is absent or the humanoid is not the
        /// local player, and false when the native binding is unusable. Example: local player,
        /// binding ready, rod null gives true with free false.
        /// </summary>
        internal static bool TryGetFreeCast(Humanoid who, ItemDrop.ItemData rod, out bool free)
        {
            free = false;
            Initialize();
            if (!_present || who == null || Player.m_localPlayer == null || who != Player.m_localPlayer)
            {
                return true;
            }
            if (!_nativeReady)
            {
                return false;
            }
            try
            {
                free = rod != null && _castsFree(rod);
                return true;
            }
            catch (Exception exception)
            {
                _nativeReady = false;
                WarnNative(exception.GetBaseException().Message);
                return false;
            }
        }

        /// <summary>
        /// This does not call Initialize, so it returns false until another entry point has run
        /// discovery.
        /// </summary>
        internal static bool IsNativeAmmo(Attack attack, ItemDrop.ItemData ammo)
        {
            if (!_nativeReady || attack == null || ammo?.m_shared == null || ammo.m_dropPrefab == null || ammo.m_stack != 1)
            {
                return false;
            }
            try
            {
                // The ammo must be the very same object as the plugin's static item and the
                // attack's current ammo, belong to the local player's attack, and share the
                // weapon's ammo type; together with the single-item stack check above, all of
                // these must hold.
                return Player.m_localPlayer != null &&
                    FishingGameAccess.AttackCharacter(attack) == Player.m_localPlayer &&
                    ammo == _nativeAmmo() &&
                    ammo == FishingGameAccess.AttackAmmo(attack) &&
                    ammo.m_shared.m_ammoType == attack.GetWeapon()?.m_shared?.m_ammoType;
            }
            catch (Exception exception)
            {
                _nativeReady = false;
                WarnNative(exception.GetBaseException().Message);
                return false;
            }
        }

        /// <summary>
        /// True when the plugin is absent, false when its native binding is not ready, and
        /// otherwise true only when the Harmony patch layout matches what Initialize recorded.
        /// </summary>
        internal static bool ValidateNativeBaitPatches()
        {
            Initialize();
            if (!_present)
            {
                return true;
            }
            if (!_nativeReady)
            {
                return false;
            }
            try
            {
                foreach (RequiredPatch required in RequiredPatches)
                {
                    Patches info = Harmony.GetPatchInfo(required.Target);
                    IEnumerable<Patch> candidates = info == null ? Enumerable.Empty<Patch>() :
                        (required.Postfix ? info.Postfixes : info.Prefixes);
                    IEnumerable<Patch> all = info == null ? Enumerable.Empty<Patch>() :
                        info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers).Concat(info.Finalizers).Concat(info.ILManipulators);
                    // total counts the expected method anywhere on the target, in any patch kind,
                    // while native counts only the expected kind registered under the plugin's
                    // GUID at normal priority with no ordering constraints.
                    int total = info == null ? 0 : all.Count(patch => patch.PatchMethod == required.Method);
                    int native = 0;
                    foreach (Patch patch in candidates)
                    {
                        if (patch.PatchMethod == required.Method && patch.owner == PluginGuid && patch.priority == Priority.Normal &&
                            patch.before.Length == 0 && patch.after.Length == 0)
                        {
                            native++;
                        }
                    }
                    // Example: the prefix registered twice gives native 2, or also registered as a
                    // transpiler gives total 2; either case fails.
                    if (native != 1 || total != 1)
                    {
                        WarnNative("the required patch is missing or changed: " + required.Method.DeclaringType?.FullName + "." + required.Method.Name);
                        return false;
                    }
                }

                // A patch on a fingerprinted method could change what it does at run time, even
                // though its IL matched.
                foreach (MethodInfo method in ContractMethods)
                {
                    Patches info = Harmony.GetPatchInfo(method);
                    if (info != null && info.Owners.Count > 0)
                    {
                        WarnNative("a Native Bait helper is patched: " + method.DeclaringType?.FullName + "." + method.Name);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                // Unlike the other catches, this one leaves _nativeReady set, so a later call
                // tries the validation again.
                WarnNative(exception.GetBaseException().Message);
                return false;
            }
        }

        private static Func<bool> BindBoolGetter(Assembly assembly, string typeName, string property)
        {
            Type type = assembly.GetType(typeName, true);
            MethodInfo getter = RequireMethod(type, "get_" + property, typeof(bool));
            return (Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>), getter);
        }

        /// <summary>
        /// Looks only at static methods declared on this type, of any visibility, with exactly
        /// these parameter types. It throws MissingMethodException, which Initialize's catch
        /// reports, on a missing method, a different return type or open generics.
        /// </summary>
        private static MethodInfo RequireMethod(Type type, string name, Type result, params Type[] args)
        {
            MethodInfo method = type.GetMethod(name,
                BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
            if (method == null || method.ReturnType != result || method.ContainsGenericParameters)
            {
                throw new MissingMethodException(type.FullName, name);
            }
            return method;
        }

        private static void AddRequiredPatch(Assembly assembly, Type targetType, string targetName, Type[] parameters, string patchType, bool postfix)
        {
            MethodInfo target = AccessTools.DeclaredMethod(targetType, targetName, parameters) ??
                throw new MissingMethodException(targetType.FullName, targetName);
            // Single throws unless the patch class declares exactly one static non-public Prefix
            // or Postfix, whichever is requested.
            MethodInfo method = assembly.GetType(patchType, true)
                .GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.NonPublic)
                .Single(m => m.Name == (postfix ? "Postfix" : "Prefix"));
            RequiredPatches.Add(new RequiredPatch(target, method, postfix));
        }

        /// <summary>
        /// Reads the plugin's file from disk and first compares its module version id with the
        /// loaded module, so the fingerprints describe the code that is actually running.
        /// </summary>
        private static void VerifyNativeContract(Assembly assembly)
        {
            string path = assembly.Location;
            var parameters = new Mono.Cecil.ReaderParameters
            {
                ReadingMode = Mono.Cecil.ReadingMode.Deferred,
                ReadSymbols = false
            };
            using (var module = Mono.Cecil.AssemblyDefinition.ReadAssembly(path, parameters))
            {
                if (module.MainModule.Mvid != assembly.ManifestModule.ModuleVersionId)
                {
                    throw new InvalidOperationException("the loaded plugin no longer matches its file");
                }
                // Each named public constant must still equal the stated integer; the contract
                // check stops at the first mismatch.
                RequireConstant(assembly, "PassiveTree.Stat", "NativeBait", 658);
                RequireConstant(assembly, "PassiveTree.Stat", "RefundChance", 561);
                RequireConstant(assembly, "PassiveTree.Stat", "BaitSaveChance", 595);
                RequireConstant(assembly, "PassiveTree.Subject", "Bait", 127);
                foreach (KeyValuePair<string, string> expected in NativeContract)
                {
                    // Splits at the first "::". For example,
                    // "PassiveTree.CraftFisher/Float_Setup::Postfix" gives the Cecil type
                    // "PassiveTree.CraftFisher/Float_Setup", the runtime type
                    // "PassiveTree.CraftFisher+Float_Setup" and the method "Postfix".
                    int separator = expected.Key.IndexOf("::", StringComparison.Ordinal);
                    string typeName = expected.Key.Substring(0, separator);
                    string methodName = expected.Key.Substring(separator + 2);
                    var method = (module.MainModule.GetType(typeName) ?? throw new TypeLoadException(typeName))
                        .Methods.Single(m => m.Name == methodName);
                    // A method without a body, such as an abstract or extern one, fails the
                    // contract just as a mismatched hash does.
                    if (!method.HasBody || !string.Equals(Fingerprint(method), expected.Value, StringComparison.Ordinal))
                    {
                        throw new InvalidOperationException("the Native Bait behavior contract changed: " + expected.Key);
                    }
                    // Each method is added only after its hash has matched, so a failure partway
                    // through leaves the earlier entries in the list until Reset.
                    Type runtimeType = assembly.GetType(typeName.Replace('/', '+'), true);
                    ContractMethods.Add(runtimeType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                        .Single(m => m.Name == methodName));
                }
            }
        }

        /// <summary>
        /// The field must be a public static literal, that is a const, and its raw value is
        /// converted to int before the comparison.
        /// </summary>
        private static void RequireConstant(Assembly assembly, string typeName, string name, int expected)
        {
            FieldInfo field = assembly.GetType(typeName, true).GetField(name, BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Static);
            if (field == null || !field.IsLiteral || Convert.ToInt32(field.GetRawConstantValue(), CultureInfo.InvariantCulture) != expected)
            {
                throw new InvalidOperationException("the Native Bait stat identifier changed: " + typeName + "." + name);
            }
        }

        /// <summary>
        /// Builds a canonical text of the method: the full signature, whether it is static, the
        /// InitLocals flag, the local variable types, each instruction, and the exception handlers.
        /// It then returns the SHA-256 of the UTF-8 text as uppercase hex without dashes.
        /// </summary>
        private static string Fingerprint(Mono.Cecil.MethodDefinition method)
        {
            var body = method.Body;
            var output = new StringBuilder();
            output.Append(method.FullName).Append('|').Append(method.IsStatic).Append('|')
                .Append(body.InitLocals).Append('\n');
            foreach (Mono.Cecil.Cil.VariableDefinition variable in body.Variables)
            {
                output.Append("L:").Append(variable.VariableType.FullName).Append('\n');
            }
            foreach (Mono.Cecil.Cil.Instruction instruction in body.Instructions)
            {
                string operand;
                switch (instruction.Operand)
                {
                    case null: operand = string.Empty; break;
                    // Branch and switch targets are written as instruction indices rather than
                    // byte offsets, so the text does not depend on how the branches are encoded.
                    case Mono.Cecil.Cil.Instruction target: operand = "I:" + InstructionIndex(body, target); break;
                    case Mono.Cecil.Cil.Instruction[] targets: operand = "B:" + string.Join(",",
                        targets.Select(target => InstructionIndex(body, target))); break;
                    case Mono.Cecil.MethodReference reference: operand = "M:" + reference.FullName; break;
                    case Mono.Cecil.FieldReference reference: operand = "F:" + reference.FullName; break;
                    case Mono.Cecil.TypeReference reference: operand = "T:" + reference.FullName; break;
                    case Mono.Cecil.Cil.VariableDefinition variable: operand = "V:" + variable.Index + ":" + variable.VariableType.FullName; break;
                    case Mono.Cecil.ParameterDefinition parameter: operand = "P:" + parameter.Index + ":" + parameter.ParameterType.FullName; break;
                    case Mono.Cecil.CallSite site: operand = "C:" + site.FullName; break;
                    // The length prefix keeps a string operand that contains a newline from
                    // blending into the lines that follow.
                    case string text: operand = "S:" + text.Length.ToString(CultureInfo.InvariantCulture) + ":" + text; break;
                    // The "R" invariant format writes floats so that they round-trip, and the text
                    // does not vary with the machine's culture.
                    case float single: operand = single.ToString("R", CultureInfo.InvariantCulture); break;
                    case double floating: operand = floating.ToString("R", CultureInfo.InvariantCulture); break;
                    default: operand = Convert.ToString(instruction.Operand, CultureInfo.InvariantCulture) ?? string.Empty; break;
                }
                // Dropping "_S" makes short and long forms read alike; for example, Br_S becomes
                // "Br" and Ldarg_S becomes "Ldarg".
                output.Append(instruction.OpCode.Code.ToString().Replace("_S", string.Empty)).Append(' ').Append(operand).Append('\n');
            }
            foreach (var handler in body.ExceptionHandlers)
            {
                output.Append("E:").Append(handler.HandlerType).Append(':')
                    .Append(InstructionIndex(body, handler.TryStart)).Append(':')
                    .Append(InstructionIndex(body, handler.TryEnd)).Append(':')
                    .Append(InstructionIndex(body, handler.HandlerStart)).Append(':')
                    .Append(InstructionIndex(body, handler.HandlerEnd)).Append(':')
                    .Append(InstructionIndex(body, handler.FilterStart)).Append(':')
                    .Append(handler.CatchType?.FullName).Append('\n');
            }
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(output.ToString()))).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// A null instruction maps to Count. That covers a handler end past the last instruction
        /// and a FilterStart that is not set.
        /// </summary>
        private static int InstructionIndex(Mono.Cecil.Cil.MethodBody body, Mono.Cecil.Cil.Instruction instruction)
        {
            return instruction == null ? body.Instructions.Count : body.Instructions.IndexOf(instruction);
        }

        /// <summary>
        /// Only the first native failure is logged; later reasons are dropped until Reset.
        /// </summary>
        private static void WarnNative(string reason)
        {
            if (!_nativeWarning)
            {
                _nativeWarning = true;
                WriteWarning("Path of Valheiman Native Bait integration is unavailable; free multi-line casts must be stopped before bait consumption. " + reason);
            }
        }

        private static void WarnUi(string reason)
        {
            if (!_uiWarning)
            {
                _uiWarning = true;
                WriteWarning("Path of Valheiman inventory input state is unavailable; fishing bag clicks are left to that mod. " + reason);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteWarning(string message)
        {
            TrollingFishingPlugin.ModLogger.LogWarning(message);
        }

        /// <summary>
        /// Immutable record of one required patch: the game method, the plugin's patch method, and
        /// whether that method is a postfix.
        /// </summary>
        private sealed class RequiredPatch
        {
            internal readonly MethodInfo Target;
            internal readonly MethodInfo Method;
            internal readonly bool Postfix;
            internal RequiredPatch(MethodInfo target, MethodInfo method, bool postfix)
            {
                Target = target;
                Method = method;
                Postfix = postfix;
            }
        }
    }
}
