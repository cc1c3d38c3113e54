/*
 * Controls a menu background screen that shows 3D cars, camera angles and 2D backdrop panels. The
 * screen manager keeps it loaded permanently, and other code reaches it through the static
 * ScreenController accessor. OnScreenLoaded casts the generic screen view to
 * MenuBackground3DScreenView and calls its Load. OnScreenActivate then calls ShowUp. Every other
 * member passes straight to that view, so none of them can be used before OnScreenLoaded has run,
 * because the cached view is null until then.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldeNor.DesignPatterns;
using TaldeNor.Utils;
using TaldeNor.UI;
using Game.Behaviours;
using Game.Documents;

namespace Game.UI
{
    public class MenuBackground3DScreenController : ScreenController
    {
        public enum CameraAngle
        {
            Default,
            Rotate,
            Rear,
            Stylish,
            Results,
            Versus
        }

        private MenuBackground3DScreenView _menuBackground3DScreenView;

        public override string SceneName
        {
            get
            {
                return "SCR_MenuBackground3D";
            }
        }

        public override ScreenManager.PersistenceHint Persistence
        {
            get
            {
                // KeepAlways means this screen is not unloaded between menus, so the cars and
                // camera state held by the view carry over from one menu to the next.
                return ScreenManager.PersistenceHint.KeepAlways;
            }
        }

        public static MenuBackground3DScreenController ScreenController
        {
            get
            {
                // Looks up the live instance through the screen manager singleton instead of
                // keeping its own static reference.
                return ScreenManager.Instance.GetScreen<MenuBackground3DScreenController>();
            }
        }

        public IList<CarBehaviour> CarBehaviours
        {
            get
            {
                return _menuBackground3DScreenView.CarBehaviours;
            }
        }

        public IList<CarInstance> CarInstances
        {
            get
            {
                return _menuBackground3DScreenView.CarInstances;
            }
        }

        public Camera CameraCarAnd2D
        {
            get
            {
                return _menuBackground3DScreenView.CameraCarAnd2D;
            }
        }

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            // The "as" cast yields null if the scene's view is of another type. In that case Load
            // on the next line, and every later forwarded call, throws NullReferenceException.
            _menuBackground3DScreenView = _screenView as MenuBackground3DScreenView;

            _menuBackground3DScreenView.Load();
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            // Runs on every activation, unlike Load, which runs once per scene load.
            _menuBackground3DScreenView.ShowUp();
        }

        public override void OnControlsActivate(bool isEnable)
        {
            base.OnControlsActivate(isEnable);
        }

        public void ShowCarNamePanel(bool show, bool useTransition = true)
        {
            _menuBackground3DScreenView.ShowCarNamePanel(show, useTransition);
        }

        public void ShowCarBarsPanel(bool show, bool useTransition = true)
        {
            _menuBackground3DScreenView.ShowCarBarsPanel(show, useTransition);
        }

        public void ShowCarVersusPanels(bool show, bool useTransition)
        {
            _menuBackground3DScreenView.ShowCarVersusPanels(show, useTransition);
        }

        public void SwitchCameraAngle(CameraAngle newCameraAngle, bool resetPlatformRotation, bool useTransition = true)
        {
            _menuBackground3DScreenView.SwitchCameraAngle(newCameraAngle, resetPlatformRotation, useTransition);
        }

        public void SwitchCar(CarBehaviour carBehaviour, CarInstance carInstance, bool forward)
        {
            _menuBackground3DScreenView.SwitchCar(carBehaviour, carInstance, forward);
        }

        public void ResetSelectedCar()
        {
            _menuBackground3DScreenView.ResetSelectedCar();
        }

        public void RemoveCarVersus()
        {
            _menuBackground3DScreenView.RemoveCarVersus();
        }

        /// <summary>
        /// The goIn flag is passed to the view's MoveCar, which moves the car in or out.
        /// </summary>
        public void ShowCarWithAnimation(bool goIn)
        {
            _menuBackground3DScreenView.MoveCar(goIn);
        }

        public void ShowCarVersus(CarClass carClass)
        {
            _menuBackground3DScreenView.ShowCarVersus(carClass);
        }

        public void SwitchUpgrade(CarInstance car, string upgradeName)
        {
            _menuBackground3DScreenView.SwitchUpgrade(car, upgradeName);
        }

        /// <summary>
        /// The default speed of 0 matters mainly when disabling; callers that enable dragging
        /// should pass a speed.
        /// </summary>
        public void EnableCarRotationDragInput(bool enable, float rotationSpeed = 0f)
        {
            _menuBackground3DScreenView.EnableCarRotationDragInput(enable, rotationSpeed);
        }

        public void ShowBackGround2D(bool show, bool showMiddlePanel, float transitionDuration)
        {
            _menuBackground3DScreenView.ShowBackGround2D(show, showMiddlePanel, transitionDuration);
        }

        /// <summary>
        /// This overload leaves the transition duration to the view's own overload.
        /// </summary>
        public void ShowBackGround2D(bool show, bool showMiddlePanel)
        {
            _menuBackground3DScreenView.ShowBackGround2D(show, showMiddlePanel);
        }
    }
}
