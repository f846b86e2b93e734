/*
 * Declares a disposable license-manager session that requests and releases licenses and lists
 * floating and node-locked features.
 */
using System.Collections.Generic;
using Ixlevik.Licensing;
using System;

namespace Ixlevik.Licensing
{
    interface ILMApi : IDisposable
    {
        LMRequestResponse RequestLicenses(LMRequestInfo request);

        void SetUserInfo(string host, string user);
        void ReleaseAll();
        List<IFeatureInfo> GetFloatingLicenseStats();
        List<IFeatureInfo> GetNodeLockedFeatures();
    }
}
