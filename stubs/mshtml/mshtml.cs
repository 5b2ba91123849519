// Stand-in for the mshtml document interop types: the real ones are COM interop types implemented by the browser's document; these declare only the members the SAML log-in reads.
using System.Collections;

namespace mshtml
{
    public interface IHTMLDocument3
    {
        IHTMLElementCollection getElementsByTagName(string tagName);
    }

    /// <summary>
    /// Enumerates IHTMLElement items.
    /// </summary>
    public interface IHTMLElementCollection : IEnumerable
    {
    }

    public interface IHTMLElement
    {
        string getAttribute(string attributeName, int flags);
    }
}
