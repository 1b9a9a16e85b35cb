/*
 * Carries a list of contact entries alongside the inherited CommandParameters fields, and is
 * hidden from property grids and editor completion.
 */
using System.ComponentModel;
using System.Collections.Generic;

using DataNetBase;

namespace DataNetAPI
{
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class GSMContactsCommandParameters : CommandParameters
    {
        public List<ContactInformation> ContactInfoList;
        public GSMContactsCommandParameters() { }
    }
}
