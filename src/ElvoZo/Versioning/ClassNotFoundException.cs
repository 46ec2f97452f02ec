using System;

using QuariLia;

namespace ElvoZo.Versioning
{
    public class ClassNotFoundException : Exception, IExceptionHeading
    {
        public readonly string DollarType;

        /// <summary>
        /// dollarType is put into the message exactly as given.
        /// </summary>
        public ClassNotFoundException(string dollarType) : base("Resource type '" + dollarType + "' is not in the target GameMaker release.")
        {
            DollarType = dollarType;
        }

        /// <summary>
        /// Where reporting an exception automatically, this can be used as the heading of the report.
        /// </summary>
        /// <returns></returns>
        public string GetHeading()
        {
            // Shared by every instance so that reports can group these exceptions under one
            // heading.
            return "Resource kinds that are not supported in your version of GameMaker.";
        }
    }
}
