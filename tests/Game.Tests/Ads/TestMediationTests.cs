using Game.Managers;
using Game.Start;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests.Ads
{
    public class TestMediationTests : EngineTest
    {
        /// <summary>The first scene's test button, after its first frame, with the ads in test mode or not.</summary>
        private static TestMediation StartTestMediation(bool testMode)
        {
            StartScene.CreateManagers();
            AdsManager.Instance.test = testMode;
            Host.RunFrame();
            return Object.FindObjectOfType<TestMediation>();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheTestButtonShowsOnlyInTestMode(bool testMode)
        {
            Assert.Equal(testMode, StartTestMediation(testMode).test.gameObject.activeSelf);
        }

        [Fact]
        public void TheTestButtonStartsTheMediationTest()
        {
            TestMediation mediation = StartTestMediation(true);
            Log.Clear();

            ExecuteEvents.Execute(mediation.test.gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);

            Assert.Equal(new[] { "Log: InitTest" }, Log);
        }
    }
}
