/*
 * Exposes values from the appSettings section of the application configuration, reading the
 * configuration on every property access instead of caching. String properties return the raw
 * value, which is null when the key is missing. Numeric and boolean properties parse the value and
 * fall back to a default when parsing fails. Every member is virtual, so derived types can
 * override any value.
 */
namespace Ixlevik.Licensing.AWS
{
    using System.Configuration;

    internal class ApplicationSettings
    {
        public virtual string AwsDSSGateway
        {
            get
            {
                return ConfigurationManager.AppSettings["AwsDSSGateway"];
            }
        }

        public virtual string AwsAssetsGateway
        {
            get
            {
                return ConfigurationManager.AppSettings["AwsAssetsGateway"];
            }
        }

        public virtual string AlfredGateway
        {
            get
            {
                return ConfigurationManager.AppSettings["AlfredGateway"];
            }
        }

        public virtual string AssetLookupGateway 
        {
            get
            {
                return ConfigurationManager.AppSettings["AssetLookupGateway"];
            }
        }

        public virtual string AwsKey
        {
            get
            {
                return ConfigurationManager.AppSettings["AwsKey"];
            }
        }

        /// <summary>
        /// A missing or unparsable value leaves val at false, so the feature stays off unless the
        /// key parses as true. bool.TryParse ignores case, so "True" also turns it on.
        /// </summary>
        public virtual bool AwsEnabled 
        {
            get
            {
                bool val;
                bool.TryParse(ConfigurationManager.AppSettings["AwsEnabled"], out val);
                return val;
            }
        }

        public virtual int AwsPushInterval 
        {
            get
            {
                int val;
                int.TryParse(ConfigurationManager.AppSettings["AwsPushInterval"], out val);
                // Missing, non-numeric, zero and negative values all give 10000. For example "-5"
                // parses to -5 and becomes 10000, while "2500" is returned as is.
                if (val <= 0)
                {
                    val = 10000;
                }
                return val;
            }
        }

        public virtual int AwsCurrentMetaVersion
        {
            get
            {
                int val;
                // A missing or unparsable value yields 0.
                int.TryParse(ConfigurationManager.AppSettings["AwsCurrentMetaVersion"], out val);
                return val;
            }
        }

        public virtual int AwsLoggingLevel
        {
            get
            {
                int val;
                int.TryParse(ConfigurationManager.AppSettings["AwsLoggingLevel"], out val);
                return val;
            }
        }

        public virtual string AwsHostSuffix
        {
            get
            {
                return ConfigurationManager.AppSettings["AwsHostSuffix"];
            }
        }
    }
}
