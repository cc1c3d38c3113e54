using TaldeNor.Bindings;
using TaldeNor.Instancing;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Framework
{
    public class InstanceManagerTests : FrameworkTest
    {
        private readonly InstanceManager _instances;
        private readonly ScreenA _screen;

        public InstanceManagerTests()
        {
            _instances = Create<InstanceManager>();
            Create<InstanceManagerBindings>();
            Host.RunFrame();
            Host.RegisterPrefab("UI/FuelEffect", () => new GameObject("FuelEffect", typeof(Image)));
            _screen = Load<ScreenA>();
        }

        [Fact]
        public void AnInstanceForAScreenIsPooledOnReleaseReusedAndDestroyedWithTheScreen()
        {
            GameObject effect = _instances.Instantiate(_screen.gameObject, null, "UI/FuelEffect");
            Assert.True(effect.activeSelf);
            Assert.NotNull(effect.GetComponent<Image>());
            Assert.Same(_screen.transform, effect.transform.parent);

            _instances.Release(effect);
            Assert.False(effect.activeSelf);
            Assert.Same(effect, _instances.Instantiate(_screen.gameObject, null, "UI/FuelEffect"));
            Assert.True(effect.activeSelf);

            effect.transform.SetParent(null);
            _screen.Hint = ScreenManager.PersistenceHint.UnloadAlways;
            Show(_screen, 5);
            Screens.CloseScreen(_screen);
            Host.RunFrame();
            Assert.True(_screen == null);
            Assert.True(effect == null);
        }

        [Fact]
        public void PreCachedInstancesWaitInactiveAndAreHandedOutFirst()
        {
            _instances.PreCacheByResources(_screen.gameObject, "UI/FuelEffect", 2);
            Assert.Equal(2, _screen.GetComponentsInChildren<Image>(true).Length);
            Assert.Empty(_screen.GetComponentsInChildren<Image>());

            GameObject effect = _instances.Instantiate(_screen.gameObject, null, "UI/FuelEffect");

            Assert.True(effect.activeSelf);
            Assert.Equal(2, _screen.GetComponentsInChildren<Image>(true).Length);
        }

        [Fact]
        public void AnInstanceDestroyedWhileInThePoolIsNotHandedOutAgain()
        {
            Show(_screen, 5);
            GameObject effect = _instances.Instantiate(_screen.gameObject, null, "UI/FuelEffect");
            _instances.Release(effect);

            Object.Destroy(effect);
            Host.RunFrame();
            GameObject next = _instances.Instantiate(_screen.gameObject, null, "UI/FuelEffect");

            Assert.True(next != null && next.activeSelf);
        }

        [Fact]
        public void AnObjectTheManagerDidNotCreateIsDestroyedOnRelease()
        {
            var stray = new GameObject("stray");

            _instances.Release(stray);
            Host.RunFrame();

            Assert.True(stray == null);
        }

        [Fact]
        public void APrefabNotInTheBuildIsLoggedAndGivesNothing()
        {
            GameObject missing = _instances.Instantiate(_screen.gameObject, null, "UI/Missing");

            Assert.Null(missing);
            Assert.Contains(Log, line => line == "Error: The prefab 'Resources/UI/Missing' is not in the build.");
        }
    }
}
