/*
 * A plain data object that GetMachineInfo returns; each settable property matches one
 * LoaderMachineInfoFlags bit by name.
 */
using Elretra.Tools.Helpers;
using System;
using System.Collections;

namespace Elretra.Pcmover.LoadContracts {
    public class LoaderMachineInfo {
        public Version WindowsVersion {
            get; set;
        }

        public DateTime Age {
            get; set;
        }

        public RebootPendingReasons RebootPending {
            get; set;
        }

        public IDictionary EnvironmentVariables {
            get; set;
        }
    }
}
