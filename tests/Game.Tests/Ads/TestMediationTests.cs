using Game.Managers;
using Game.Start;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Ads
{
    public class TestMediationTests : EngineTest
    {
        private TestMediation CreateTestMediation(bool testMode)
        {
            StartScene.CreateManagers();
            AdsManager.Instance.test = testMode;
            TestMediation mediation = Create<TestMediation>();
            mediation.test = new GameObject("Test").AddComponent<Button>();
            mediation.test.gameObject.SetActive(!testMode);
            Host.RunFrame();
            return mediation;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheTestButtonShowsOnlyInTestMode(bool testMode)
        {
            Assert.Equal(testMode, CreateTestMediation(testMode).test.gameObject.activeSelf);
        }

        [Fact]
        public void TheTestButtonStartsTheMediationTest()
        {
            TestMediation mediation = CreateTestMediation(true);
            Log.Clear();

            mediation.MostrarTest();

            Assert.Equal(new[] { "Log: InitTest" }, Log);
        }
    }
}
