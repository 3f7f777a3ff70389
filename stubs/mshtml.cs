// Stand-in for mshtml, the interop of Internet Explorer's engine: the two interfaces that
// AppUpdateForm styles its release notes with. Under Mono the WebBrowser has no engine and
// never calls them.
namespace mshtml
{
    public interface IHTMLDocument2
    {
        IHTMLStyleSheet createStyleSheet(string bstrHref, int lIndex);
    }

    public interface IHTMLStyleSheet
    {
        int addRule(string bstrSelector, string bstrStyle, int lIndex);
    }
}
