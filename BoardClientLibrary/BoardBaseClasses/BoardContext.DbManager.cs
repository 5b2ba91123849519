using System.Globalization;

namespace BoardBaseClasses
{
    public partial class BoardContext
    {
        /// <summary>Whether the connection has been lost: nothing can be saved to the server.</summary>
        public bool IsFaultedState
        {
            get { return !IsConnected; }
        }

        /// <summary>An edition flag of the client's licence; without a licence it is off.</summary>
        public bool IsCyraVan
        {
            get { return ClientLicense != null && ClientLicense.GetKeyProperties().ContainsKey("IsCyraVan"); }
        }

        /// <summary>The name of the culture the server reads numbers and dates in (the data readers' ETL formulas use it): the server stand-in reads them invariantly.</summary>
        public string ServerCultureInfo
        {
            get { return CultureInfo.InvariantCulture.Name; }
        }
    }
}
