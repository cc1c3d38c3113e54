/*
 * Holds one race's settings as plain settable properties, with a ToString that dumps every public
 * property value for logging.
 */
using System;
using System.Xml.Serialization;
namespace Game.Documents
{
    [Serializable]
    public class Race
    {
        #region Constructor
        public Race()
        {
        }
        #endregion

        #region Properties

        public string RaceId { get; set; }
        public string Scene { get; set; }
        public string Circuit { get; set; }
        public string Pattern { get; set; }
        public int Difficulty { get; set; }
        public float InitSpeed { get; set; }
        public int MinProgress { get; set; }
        public int MaxProgress { get; set; }

        #endregion

        /// <summary>
        /// Reads all public properties by reflection and joins their values with a comma and tab;
        /// property order follows GetProperties, which .NET does not guarantee, and null values
        /// print as empty text.
        /// </summary>
        public override string ToString()
        {
            string s = string.Empty;

            var propertyInfos = typeof(Race).GetProperties();
            for(int i=0; i<propertyInfos.Length; i++)
            {
                if (i != 0)
                {
                    s += ",\t";
                }
                
                s += string.Empty + propertyInfos[i].GetValue(this, null);
            }
            return s;
        }
    }
}
