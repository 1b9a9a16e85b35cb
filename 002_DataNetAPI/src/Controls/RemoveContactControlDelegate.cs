/*
 * Signature for handlers that remove a contact, given its contact information.
 */
namespace DataNetAPI.Controls
{
    using System.Windows.Forms;
    using DataNetBase;

    public delegate void RemoveContactControlDelegate(ContactInformation ContactInfo);
}
