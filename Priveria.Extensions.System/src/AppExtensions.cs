using System;
using System.Collections.Generic;

namespace Priveria.Extensions.System
{
    public static class AppExtensions
    {
        /// <summary>
        /// The application domains this code can reach: the domain it runs in.
        /// </summary>
        public static IEnumerable<AppDomain> LoadedDomains
        {
            get { return new[] { AppDomain.CurrentDomain }; }
        }
    }
}
