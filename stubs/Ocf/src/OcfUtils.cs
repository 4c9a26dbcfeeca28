// Stand-in for the maker's Ocf library (not the real one), written from its callers in 008_Concept and 009_GeneratorLiveWcfServerApp.
#region

using System;

#endregion

namespace Ocf
{
    public static class OcfUtils
    {
        /// <summary>
        /// When true, requests and replies are written to the console, client and server side.
        /// </summary>
        public static bool Debug;

        /// <summary>
        /// Walks a \-separated path relative to root with GetChild (empty segments skipped); an
        /// empty path gives root itself.
        /// </summary>
        public static IOcfClient GetChildByPath(IOcfClient root, string path, bool forceBind)
        {
            if (root == null)
                throw new ArgumentNullException("root");

            var client = root;
            if (!String.IsNullOrEmpty(path))
                foreach (var segment in path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
                    client = client.GetChild(segment, forceBind);

            return client;
        }
    }
}
