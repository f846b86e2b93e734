using System.Collections.Generic;
using System.Xml.Serialization;
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.Licensing
{

    /// <summary>
    /// Represents the individual feature requested from the License Server
    /// </summary>
    public class LMFeatureRequest
    {
        /// <summary>
        /// The version of the feature to be checked out
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The name of the feature to be checked out
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The count of the feature to be checked out
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Type of checkout
        /// </summary>
        public IxLicenseSessionSkeleton.eCheckoutOrder CheckoutOrder { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="LMFeatureRequest"/>
        /// </summary>
        public LMFeatureRequest()
        {
            // Features default to oldest-first ordering unless the caller sets CheckoutOrder.
            CheckoutOrder = IxLicenseSessionSkeleton.eCheckoutOrder.kOldestFirst;
        }
    }

    /// <summary>
    /// Represents information about a checkout request for the License Server
    /// </summary>
    public class LMRequestInfo
    {
        /// <summary>
        /// Set to true to ensure that the license is locked to this node
        /// </summary>
        public bool NodeLocked { get; set; }

        /// <summary>
        /// Node identifier (used in conjunction with <see cref="NodeLocked"/>)
        /// </summary>
        public string NodeId { get; set; }

        /// <summary>
        /// Type of license request
        /// </summary>
        public IxLicenseSessionSkeleton.eRequestType RequestType { get; set; }

        /// <summary>
        /// Create a new instance of <see cref="LMRequestInfo"/>
        /// </summary>
        public LMRequestInfo()
        {
            NodeLocked = false;
            NodeId = string.Empty;
            // The list starts empty, so a request with no features yields a response with no
            // feature entries.
            Features = new List<LMFeatureRequest>();
            RequestType = IxLicenseSessionSkeleton.eRequestType.kAnyAvailable;
        }

        /// <summary>
        /// The individual feature requests that are being made in this request.  
        /// </summary>
        public List<LMFeatureRequest> Features { get; set; }

        /// <summary>
        /// Add a feature request to this request.
        /// </summary>
        /// <param name="request">a new <see cref="LMFeatureRequest"/></param>
        public void Add(LMFeatureRequest request)
        {
            // Features has a public setter and can be set to null. Add recreates the list in that
            // case.
            if (Features == null)
            {
                Features = new List<LMFeatureRequest>();
            }
            Features.Add(request);
        }
    }

    internal class LMFeatureResponse
    {
        public string Version { get; set; }
        public string NewestVersion { get; set; }
        public string OldestVersion { get; set; }
        public string FeatureName { get; set; }
        public int GrantedCount { get; set; }
        public IxLicenseSessionSkeleton.eLMError ErrCode { get; set; }
        public string ErrMsg { get; set; }

        public LMFeatureResponse() { }
    }

    internal class LMRequestResponse
    {
        public IxLicenseSessionSkeleton.eLMError ErrCode { get; set; }
        public string ErrMsg { get; set; }
        /// <summary>
        /// This stays null until the first Add, so a response built for zero features has a null
        /// Features list.
        /// </summary>
        public List<LMFeatureResponse> Features { get; set; }

        public void Add(LMFeatureResponse request)
        {
            if (Features == null)
            {
                Features = new List<LMFeatureResponse>();
            }
            Features.Add(request);
        }
    }
}
