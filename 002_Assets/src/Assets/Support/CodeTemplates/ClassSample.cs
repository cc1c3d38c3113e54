using UnityEngine;
using System.Collections.Generic;

namespace TaldeNor.CodeTemplates
{
    /// <summary>
    /// This is a class example with some code conventions.
    /// Use it as a base for your classes and remove comments at your convenience!
    /// </summary>
    public class ClassSample : MonoBehaviour
    {
        #region Private and protected members

        //Name should be in camelCase (starting with lowercase letter)
        /// <summary>
        /// Sample of a variable, that is always in a "//Comment!" on the line above it. Comment, as well as the constant should not end with a dot!
        /// </summary>
        [SerializeField]
        private int _varVisibleInEditor;

        /// <summary>
        /// This is the private backing field for MyProperty.
        /// </summary>
        private int _myVar;

        /// <summary>
        /// This is cached in Awake so later methods avoid repeated GetComponent calls.
        /// </summary>
        private Rigidbody _rigidBody;
        #endregion


        #region Properties

        public int MyProperty
        {
            //Getters and setters should be after the variable declaration.
            //Lines are single statements or may contain condition.
            get { return _myVar; }

            set
            {
                _myVar = value;
            }
        }

        /// <summary>
        /// The auto-property has a compiler-generated backing field, so it needs no private member.
        /// </summary>
        public int MyOtherProperty { get; set; }

        #endregion

        #region Events

        //Callback that works as event.
        public delegate void ClickEventHandler(int x, int y);
        /// <summary>
        /// The event is null until something subscribes.
        /// </summary>
        public event ClickEventHandler OnClick;

        //Callback in method style.
        public delegate void LoadingFinishedCallback();
        #endregion

        #region Basic Methods

        private void Awake()
        {
            // GetComponent returns null when the GameObject has no Rigidbody.
            _rigidBody = GetComponent<Rigidbody>();
        }

        private void Start()
        {
            // This relies on Awake having run first, which Unity guarantees before Start.
            _rigidBody.transform.position = Vector3.zero;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// This always returns 0, whatever its arguments.
        /// </summary>
        public int MyPublicMethod(int param1, string path)//Parameters should be clear about its types
        {
            //Multiple lines of code are normally separated by an empty line.

            for (int i = 0; i < 100; i++)
            {
                //Inner loops have more indentation and are easily readable (by identical variable names) to the code before.
            }

            // The list is empty, so the foreach body below never runs.
            List<int> list = new List<int>();
            foreach (int entry in list)
            {
                //Code in example don't make sense!
                int entry2 = entry + 3;
            }

            //End with empty lines before closing bracket of method.

            return 0;
        }

        #endregion

        #region Handle Events

        //Callback in event style
        private void OnObjectLoaded()
        {
            //handle callback.
        }

        //Callback in method style
        private void OnWeaponLoadedCallback()
        {
            //handle callback.
        }
        #endregion

        #region Protected methods

        protected int ProtectedMethod(int param1, int param2)
        {
            return 0;
        }

        #endregion


        #region Private Methods

        private void PrivateMethod()
        {
            // The null check is needed because raising an event with no subscribers would throw
            // NullReferenceException.
            if (OnClick != null)
            {
                OnClick(0, 0);
            }
        }

        #endregion

        #region Internal class

        /// <summary>
        /// The enum is protected, so it is visible only to this class and its subclasses.
        /// </summary>
        protected enum ProtectedEnum // Name of an enum is in CamelCase and not ending with "Enum".
        {
            Value1, Value2
        }

        private struct HttpResultData
        {
            public int ResultCode {get; set; }
        }
        #endregion
    }
}
