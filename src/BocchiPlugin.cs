/*
 * Loads an embedded asset bundle, gives two of its materials the game's HGStandard shader,
 * registers the skin's display-name token through a hook on Language.LoadStrings, and waits for
 * BodyCatalog before building the skin. The skin is a SkinDef for CommandoBody, built from bundled
 * meshes, materials and icon. It is appended to the body's ModelSkinController and written back
 * into BodyCatalog.skins. SkinDef.Awake is hooked out while the SkinDef is created. Each field is
 * assigned through TryCatchThrow, so a failure is logged with the name of the field that caused
 * it.
 */
using BepInEx;
using RoR2;
using RoR2.ContentManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;

namespace Bocchi
{
    [BepInPlugin("com.Quabeza.Bocchi", "Bocchi", "1.0.0")]
    public class BocchiPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set at the start of Start; until then InstanceLogger yields null through the
        /// null-conditional access.
        /// </summary>
        internal static BocchiPlugin Instance { get; private set; }
        internal static BepInEx.Logging.ManualLogSource InstanceLogger => Instance?.Logger;

        /// <summary>
        /// Receives each bundled material right after its shader has been swapped for the game's.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();
        /// <summary>
        /// Shared by shader replacement and skin construction, so it must be loaded before either
        /// runs, which Start does first.
        /// </summary>
        private static AssetBundle assetBundle;

        private void Start()
        {
            Instance = this;
            
            // The resource name must match the embedded bundle's manifest name exactly, or the
            // stream passed to LoadFromStream is null.
            using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Bocchi.quabezabocchi"))
            {
                assetBundle = AssetBundle.LoadFromStream(assetStream);
            }

            // FindBodyPrefab and BodyCatalog.skins are only usable once the catalog is ready, so
            // skin creation is deferred until then.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

            // An On-style hook: LanguageLoadStrings receives the original LoadStrings as a
            // delegate plus the Language instance.
            MonoMod.RuntimeDetour.HookGen.HookEndpointManager.Add(typeof(Language).GetMethod(nameof(Language.LoadStrings)), new Action<Action<Language>, Language>(LanguageLoadStrings));
            
            // Runs after assetBundle is assigned because it loads materials from it.
            ReplaceShaders();
        }

        private static void ReplaceShaders()
        {
            // Addressables key of the game's standard shader.
            const string hgStandardShaderPath = "RoR2/Base/Shaders/HGStandard.shader";

            LoadMaterialsWithReplacedShader(hgStandardShaderPath, "Assets/Resources/Bocchi.mat", "Assets/Resources/Weapons.mat");
        }

        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            // WaitForCompletion blocks until the shader is loaded, so each material below gets a
            // loaded shader.
            var shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();

            foreach (string materialPath in materialPaths)
            {
                // Paths must match the bundle's asset names; LoadAsset returns null for a missing
                // name.
                var material = assetBundle.LoadAsset<Material>(materialPath);

                material.shader = shader;

                // These are the same material objects that later LoadAsset calls for the same
                // paths return to the skin's renderer infos.
                materialsWithRoRShader.Add(material);
            }
        }

        /// <summary>
        /// Calls the original first so the language's strings are loaded, then adds the token so it
        /// is present afterwards.
        /// </summary>
        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            orig.Invoke(self);
            // Must equal the nameToken assigned to the SkinDef.
            self.SetStringByToken("QUABEZA_SKIN_BOCCHISKIN_NAME", "Bocchi");
        }

        /// <summary>
        /// Message holds the label of the field being set and InnerException holds the original
        /// error, so the catch in AddCommandoBodyBocchiSkinSkin can report which field failed.
        /// </summary>
        private class FieldException : Exception
        {
            public FieldException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }

        private static void BodyCatalogInit()
        {
            // Awake is private, so it is found by reflection. While hooked with Nothing, which
            // never calls orig, CreateInstance<SkinDef> skips Awake before the fields are filled.
            // The hook is removed afterwards so other SkinDefs keep their normal Awake.
            var method = typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
            MonoMod.RuntimeDetour.HookGen.HookEndpointManager.Add(method, new Action<Action<SkinDef>, SkinDef>(Nothing));

            AddCommandoBodyBocchiSkinSkin();

            // A new delegate to the same static method compares equal to the one added, so this
            // removes that hook.
            MonoMod.RuntimeDetour.HookGen.HookEndpointManager.Remove(method, new Action<Action<SkinDef>, SkinDef>(Nothing));
        }

        private static void Nothing(Action<SkinDef> orig, SkinDef self)
        {
        }

        private static void AddCommandoBodyBocchiSkinSkin()
        {
            const string bodyName = "CommandoBody";
            const string skinName = "BocchiSkin";

            try
            {
                var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);

                // Unity's bool conversion treats both null and destroyed objects as false.
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin because \"" + bodyName + "\" doesn't exist");
                    return;
                }

                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\" because it doesn't have \"ModelLocator\" component");
                    return;
                }

                var model = modelLocator.modelTransform.gameObject;
                var skinController = model ? model.GetComponent<ModelSkinController>() : null;
                if (!skinController)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }

                // Includes inactive renderers. The indices 0, 3 and 6 used below depend on this
                // hierarchy order, and fewer than seven renderers makes the lookup throw inside a
                // TryCatchThrow.
                var renderers = model.GetComponentsInChildren<Renderer>(true);

                var skin = ScriptableObject.CreateInstance<SkinDef>();

                TryCatchThrow("Icon", () =>
                {
                    skin.icon = BocchiPlugin.assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\Bocchi\\Icons\\BocchiSkinIcon.png");
                });

                skin.name = skinName;
                skin.nameToken = "QUABEZA_SKIN_BOCCHISKIN_NAME";
                skin.rootObject = model;

                TryCatchThrow("Base Skins", () =>
                {
                    // Uses the body's first skin as the base. An empty skins array throws here and
                    // is reported as "Base Skins".
                    skin.baseSkins = new SkinDef[]
                    {
                    skinController.skins[0]
                    };
                });

                TryCatchThrow("Unlockable Name", () =>
                {
                    // Null when no unlockable is named "Bocchi".
                    skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(
                    (def) =>
                    {
                        return def.cachedName == "Bocchi";
                    });
                });

                TryCatchThrow("Game Object Activations", () =>
                {
                    skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
                });

                TryCatchThrow("Renderer Infos", () =>
                {
                    // Renderer 6 gets the body material, and renderers 3 and 0 get the weapon
                    // material.
                    skin.rendererInfos = new CharacterModel.RendererInfo[]
                    {
                    new CharacterModel.RendererInfo
                    {
                    defaultMaterial = BocchiPlugin.assetBundle.LoadAsset<Material>("Assets/Resources/Bocchi.mat"),
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false,
                    renderer = renderers[6]
                    },
                    new CharacterModel.RendererInfo
                    {
                    defaultMaterial = BocchiPlugin.assetBundle.LoadAsset<Material>("Assets/Resources/Weapons.mat"),
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false,
                    renderer = renderers[3]
                    },
                    new CharacterModel.RendererInfo
                    {
                    defaultMaterial = BocchiPlugin.assetBundle.LoadAsset<Material>("Assets/Resources/Weapons.mat"),
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false,
                    renderer = renderers[0]
                    },
                    };
                });

                TryCatchThrow("Mesh Replacements", () =>
                {
                    // Targets the same three renderers as the renderer infos, pairing each mesh
                    // with the renderer that uses its material.
                    skin.meshReplacements = new SkinDef.MeshReplacement[]
                    {
                    new SkinDef.MeshReplacement
                    {
                    mesh = BocchiPlugin.assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\Bocchi\\Meshes\\Bocchi_mesh.mesh"),
                    renderer = renderers[6]
                    },
                    new SkinDef.MeshReplacement
                    {
                    mesh = BocchiPlugin.assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\Bocchi\\Meshes\\bocchi the glock.002.mesh"),
                    renderer = renderers[3]
                    },
                    new SkinDef.MeshReplacement
                    {
                    mesh = BocchiPlugin.assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\Bocchi\\Meshes\\bocchi the glock.mesh"),
                    renderer = renderers[0]
                    },
                    };
                });

                TryCatchThrow("Minion Skin Replacements", () =>
                {
                    skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                });

                TryCatchThrow("Projectile Ghost Replacements", () =>
                {
                    skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
                });

                // Array.Resize allocates a new array and rebinds the field through ref. For
                // example, 4 skins become 5, and the new skin goes into index 4.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;
                // The catalog entry is set to the resized array, which is a new object that
                // includes the new skin.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
            }
            catch (FieldException e)
            {
                // A field failure logs the field label and then the original exception.
                InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
                InstanceLogger.LogWarning("Field causing issue: " + e.Message);
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception e)
            {
                // Errors outside TryCatchThrow, such as from the lookups or the final array
                // update, land here.
                InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
                InstanceLogger.LogError(e);
            }
        }

        /// <summary>
        /// Runs the action and wraps any exception in a FieldException labelled with message. A
        /// null action does nothing.
        /// </summary>
        private static void TryCatchThrow(string message, Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                throw new FieldException(message, e);
            }
        }
    }
}
