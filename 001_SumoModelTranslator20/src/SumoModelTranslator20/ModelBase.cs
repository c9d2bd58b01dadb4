namespace SumoModelTranslator20
{
    /// <summary>
    /// Represents a service agent which holds and provides numerous functionalities<br /> 
    /// which are common to most of the model classes
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ModelBase
    {
        /// <summary>
        /// Gets the value of name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
            set
            {
                // The C++ form is recomputed on every set, so CPPName always follows Name.
                _name = value;
                _cppName = Common.StringToCPP(_name);
            }
        }
        /// <summary>
        /// Returns name in CPP format.
        /// </summary>
        /// <value>The name of the CPP.</value>
        public string CPPName {get { return _cppName; }}

        private string _name = string.Empty;
        private string _cppName = string.Empty;
   }

}
