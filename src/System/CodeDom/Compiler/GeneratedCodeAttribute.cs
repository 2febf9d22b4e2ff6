namespace System.CodeDom.Compiler
{
    using System;
    /// <devdoc>
    ///    <para>Identifies generated code.</para>
    /// </devdoc>
    [AttributeUsage(AttributeTargets.All, Inherited=false, AllowMultiple=false)]
    public sealed class GeneratedCodeAttribute : Attribute { 
        /// <summary>
        /// Applies to any target at most once and is not inherited. Tool and version are stored as
        /// given, null included, and never change after construction.
        /// </summary>
        private string tool;
        private string version;
        
        /// <devdoc>
        /// <para>Initializes a new instance of the 
        ///    <see cref='System.CodeDom.Compiler.GeneratedCodeAttribute'/> 
        ///    class.</para>
        /// </devdoc>
        public GeneratedCodeAttribute(string tool, string version) { 
            this.tool = tool;
            this.version = version;
        }
        
        /// <devdoc>
        ///    <para>Gets the tool that was used to 
        ///       generate the code.</para>
        /// </devdoc>
        public string Tool {
            get {
                return tool;
            }
        }
        
        /// <devdoc>
        /// <para>Gets the version of the tool that was
        ///    used to generate the code.</para>
        /// </devdoc>
        public string Version  {
            get {
                return version;
            }
        }
    }
}
