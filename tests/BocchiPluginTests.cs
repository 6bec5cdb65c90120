/*
 * Each test builds a new Host, resetting the catalog and unlockables, loads the plug-in and checks
 * through the stubs what it did: the bundle materials' shader, the skin name after any language
 * load, the skin Commando gets once the catalog is available, and the log when it can't.
 */
using Bocchi.Example;
using RoR2;
using RoR2.ContentManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Bocchi.Tests
{
    // One class, so that these tests, which share the plug-in's statics and the console, never run in parallel.
    public class BocchiPluginTests
    {
        private const string hgStandard = "RoR2/Base/Shaders/HGStandard.shader";
        private const string token = "QUABEZA_SKIN_BOCCHISKIN_NAME";

        [Fact]
        public void StartGivesBothBundleMaterialsTheHGStandardShader()
        {
            new Host().LoadPlugin();

            // The stub bundle returns the same object for a name on every load, so the plug-in's
            // shader shows here; stub Addressables name an asset by its key.
            var bundle = (AssetBundle)typeof(BocchiPlugin).GetField("assetBundle", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(hgStandard, bundle.LoadAsset<Material>("Assets/Resources/Bocchi.mat").shader.name);
            Assert.Equal(hgStandard, bundle.LoadAsset<Material>("Assets/Resources/Weapons.mat").shader.name);
        }

        [Fact]
        public void EveryLanguageLoadNamesTheSkinBocchi()
        {
            new Host().LoadPlugin();
            // A new Language, not the host's, so the hook must reach every instance; its own text
            // for the token must give way to Bocchi.
            var language = new Language(new Dictionary<string, string> { [token] = "Other", ["OTHER_TOKEN"] = "Other" });

            language.LoadStrings();

            Assert.Equal("Bocchi", language.GetLocalizedStringByToken(token));
            Assert.Equal("Other", language.GetLocalizedStringByToken("OTHER_TOKEN"));
        }

        [Fact]
        public void AddsBocchiSkinToCommandoOnceTheBodyCatalogIsAvailable()
        {
            var host = new Host();
            var unlockable = new UnlockableDef { cachedName = "Bocchi" };
            // Host has just reset the unlockables, so this one is seen only here; the skin must
            // hold this very object.
            ContentManager.unlockableDefs = ContentManager.unlockableDefs.Append(unlockable).ToArray();
            host.LoadPlugin();
            // The catalog isn't available yet, so Commando has only the default skin.
            Assert.Single(host.skinController.skins);

            host.GoOn();

            var skins = host.skinController.skins;
            var skin = skins.Last();
            Assert.Equal(new[] { "CommandoDefault", "BocchiSkin" }, skins.Select(s => s.name));
            // Index 1 is Commando's, after OtherBody; both places must share the one new array.
            Assert.Same(skins, BodyCatalog.skins[1]);
            Assert.Equal(new[] { skins[0] }, skin.baseSkins);
            Assert.Same(unlockable, skin.unlockableDef);
            // The model has no renderer of its own, so renderers[i] is child Mesh i's.
            var renderers = host.model.GetComponentsInChildren<Renderer>(true);
            Assert.Equal(new[] { (renderers[6], "Bocchi.mat"), (renderers[3], "Weapons.mat"), (renderers[0], "Weapons.mat") }, skin.rendererInfos.Select(info => (info.renderer, Path.GetFileName(info.defaultMaterial.name))));
            Assert.All(skin.rendererInfos, info => Assert.Equal(hgStandard, info.defaultMaterial.shader.name));
            Assert.Equal(new[] { (renderers[6], "Bocchi_mesh.mesh"), (renderers[3], "bocchi the glock.002.mesh"), (renderers[0], "bocchi the glock.mesh") },
                skin.meshReplacements.Select(replacement => (replacement.renderer, Path.GetFileName(replacement.mesh.name.Replace('\\', '/')))));
            // The detour that kept SkinDef's Awake from running is gone again.
            var awakeFailure = Assert.Throws<TargetInvocationException>(() => ScriptableObject.CreateInstance<SkinDef>());
            // CreateInstance invokes Awake by reflection, which wraps its failure; the null
            // baseSkins make SelectMany throw.
            Assert.IsType<ArgumentNullException>(awakeFailure.InnerException);
        }

        [Fact]
        public void WarnsNamingTheCauseAndAddsNoSkinWhenItCannot()
        {
            // Each case breaks one thing before loading; the fourth empties both skin arrays,
            // leaving no base skin.
            var cases = new (Action<Host> breakWorld, string logged)[]
            {
                (host => host.body.name = "OtherBody", "[Warning:Bocchi] Failed to add \"BocchiSkin\" skin because \"CommandoBody\" doesn't exist"),
                (host => host.body.components.Remove(host.modelLocator), "because it doesn't have \"ModelLocator\" component"),
                (host => host.model.components.Remove(host.skinController), "because it doesn't have \"ModelSkinController\" component"),
                (host => host.skinController.skins = BodyCatalog.skins[1] = Array.Empty<SkinDef>(), "Field causing issue: Base Skins"),
                (host => host.modelLocator.modelTransform = null, "[Error:Bocchi] System.NullReferenceException"),
            };
            foreach (var (breakWorld, logged) in cases)
            {
                var host = new Host();
                breakWorld(host);
                // Kept to check by reference that no new skin array was stored anywhere.
                var skins = host.skinController.skins;
                var log = new StringWriter();
                // The stub log writes to the console, so this captures it.
                Console.SetOut(log);

                host.LoadPlugin();
                host.GoOn();

                Assert.Contains(logged, log.ToString());
                Assert.Same(skins, host.skinController.skins);
                Assert.Same(skins, BodyCatalog.skins[1]);
            }
        }
    }
}
