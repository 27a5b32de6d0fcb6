using System;
using System.IO;
using System.Net;
using AuthenticationManager;
using Configuration;

namespace Parser.Parsers.Base
{
    /// <summary>
    /// Base of every parser: fetches the page of a URL and hands it to ParserContent.
    /// </summary>
    public abstract class ParserBase
    {
        protected AuthenticatorBase m_Authenticator;
        /// <summary>
        /// Set before each request is sent, so HandleParseException still gets the address of a
        /// request that threw.
        /// </summary>
        private string m_LastUrl;

        public ParserBase(AuthenticatorBase authenticator)
        {
            m_Authenticator = authenticator;
        }

        public AuthenticatorBase Authenticator
        {
            get { return m_Authenticator; }
        }

        public abstract bool IsTitleSupported(string title);

        public abstract string FixTitle(string title);

        public abstract string GetSource();

        public abstract ParseResult EmptyParseResult();

        protected abstract ParseResult ParserContent(ParseConfig parseConfig);

        public virtual bool IsPlaylist(string Url)
        {
            return false;
        }

        /// <summary>
        /// The default accepts any non-empty string. A subclass that keeps it claims every address.
        /// </summary>
        public virtual bool IsUrlSupported(string Url)
        {
            return !string.IsNullOrEmpty(Url);
        }

        public virtual string GetId(string Url)
        {
            return Url;
        }

        public virtual ParserId GetParserId()
        {
            return ParserId.Default;
        }

        /// <summary>
        /// The whole file is fetched in one request.
        /// </summary>
        public virtual long GetBytesPerRequest(long fileSize, long length)
        {
            return fileSize;
        }

        /// <summary>
        /// With this default, ParseUrl gives EmptyParseResult for any exception instead of
        /// throwing. Overrides may map errors to a reason, such as Forbidden.
        /// </summary>
        public virtual ParseResult HandleParseException(Exception e, string url, string lastUrl)
        {
            return EmptyParseResult();
        }

        protected virtual void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
        }

        public virtual ParseResult ParseUrl(ParseConfig parseConfig)
        {
            try
            {
                // ParserContent reads PageContent, so the page must be fetched and stored first.
                parseConfig.PageContent = RetrieveURL(parseConfig.Url);
                return ParserContent(parseConfig);
            }
            catch (Exception e)
            {
                return HandleParseException(e, parseConfig.Url, m_LastUrl);
            }
        }

        protected string RetrieveURL(string url)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            AddSourceSpecificHeaders(req);
            if (m_Authenticator != null && m_Authenticator.AddCookieContainer())
            {
                // Cookies are withheld only when the configuration is limited and the
                // authenticator is limited in trial.
                if (!GlobalConfiguration.Instance.Limited || !m_Authenticator.IsLimitedInTrial())
                {
                    req.CookieContainer = m_Authenticator.GetCookieContainer();
                }
            }
            return GetResponse(req);
        }

        protected string GetResponse(HttpWebRequest req)
        {
            m_LastUrl = req.RequestUri.ToString();
            using (WebResponse response = req.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The text after start up to the first end after it, or to the end of text when no end
        /// follows. Null when start is not in text.
        /// </summary>
        public static string FindStringBetween(string text, string start, string end)
        {
            int st = text.IndexOf(start);
            if (st == -1)
            {
                return null;
            }
            st += start.Length;
            // The search for end starts after start, so an end inside start is not matched. For
            // example, ("<title>A</title>", "<title>", "</title>") gives "A".
            int en = text.IndexOf(end, st);
            return en == -1 ? text.Substring(st) : text.Substring(st, en - st);
        }

        public static string FindStringBetween(string text, string start, char end)
        {
            return FindStringBetween(text, start, end.ToString());
        }
    }
}
