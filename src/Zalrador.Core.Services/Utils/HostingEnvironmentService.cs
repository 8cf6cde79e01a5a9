/*
 * Holds an environment name, given at construction and replaceable later through the property
 * setter, behind IHostingEnvironmentService.
 */
namespace Zalrador.Core.Services.Utils
{
    public class HostingEnvironmentService : IHostingEnvironmentService
    {
        private string _environmentName;

        public string EnvironmentName
        {
            get { return _environmentName; }
            set { this._environmentName = value; }
        }

        /// <summary>
        /// The name is stored as given, with no check for null or empty.
        /// </summary>
        public HostingEnvironmentService(string environmentName)
        {
            this._environmentName = environmentName;
        }
    }
}
