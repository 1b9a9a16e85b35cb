/*
 * Describes how each device capability should appear in menus and applies that to
 * ToolStripMenuItem trees. A DeviceCapability holds the visible, enabled, checked and label state
 * for one DeviceCapabilitiesEnum value. DeviceCapabilityList collects these, and its Add overloads
 * mirror the constructors. SetCapabilities pairs a menu item with a capability by comparing the
 * item's Tag text to the enum member's name, copies the state across and then walks the item's
 * sub-menus. The enum indexer and Contains look entries up by capability.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;

namespace DataNetBase.Devices
{
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class DeviceCapability
    {
        public DeviceCapabilitiesEnum Capability { get; set; }
        public string Text { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
        public bool Checked { get; set; }

        /// <summary>
        /// The shorter overloads fill in Checked as false and Text as an empty string. An empty
        /// Text tells SetCapabilities to keep the menu item's current label.
        /// </summary>
        public DeviceCapability(DeviceCapabilitiesEnum Capability, bool Visible, bool Enabled, bool Checked, string Text)
        {
            this.Capability = Capability;
            this.Visible = Visible;
            this.Enabled = Enabled;
            this.Checked = Checked;
            this.Text = Text;
        }
        public DeviceCapability(DeviceCapabilitiesEnum Capability, bool Visible, bool Enabled, string Text) : this(Capability, Visible, Enabled, false, Text) { }
        public DeviceCapability(DeviceCapabilitiesEnum Capability, bool Visible, bool Enabled) : this(Capability, Visible, Enabled, ""){}
        public DeviceCapability(DeviceCapabilitiesEnum Capability, bool Visible, bool Enabled, bool Checked) : this(Capability, Visible, Enabled, Checked, "") { }
        /// <summary>
        /// A bare capability is visible, enabled and unchecked, with no label override.
        /// </summary>
        public DeviceCapability(DeviceCapabilitiesEnum Capability) : this(Capability, true, true, "") { }
    }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]

    public class DeviceCapabilityList : List<DeviceCapability>
    {
        public void Add(DeviceCapabilitiesEnum capability)
        {
            Add(new DeviceCapability(capability));
        }

        public void Add(DeviceCapabilitiesEnum capability, bool Visible, bool Enabled, string Text)
        {
            Add(new DeviceCapability(capability, Visible, Enabled, Text));
        }

        public void Add(DeviceCapabilitiesEnum capability, bool Visible, bool Enabled, bool Checked, string Text)
        {
            Add(new DeviceCapability(capability, Visible, Enabled, Checked, Text));
        }

        public void Add(DeviceCapabilitiesEnum capability, bool Visible, bool Enabled)
        {
            Add(new DeviceCapability(capability, Visible, Enabled));
        }

        public void Add(DeviceCapabilitiesEnum capability, bool Visible, bool Enabled, bool Checked)
        {
            Add(new DeviceCapability(capability, Visible, Enabled, Checked));
        }

        /// <summary>
        /// Drops every entry for the capability, not just the first, so duplicates added through
        /// Add are all removed.
        /// </summary>
        public void Remove(DeviceCapabilitiesEnum capability)
        {
            RemoveAll(x => x.Capability == capability);
        }

        /// <summary>
        /// Items whose Tag is null are left untouched. The first entry whose enum name equals
        /// Tag.ToString() wins. A Tag holding the enum value itself and a Tag holding its name as a
        /// string both match, since both turn into the member name. Only a matched item has its
        /// sub-menus visited.
        /// </summary>
        public void SetCapabilities(ToolStripMenuItem MenuItem)
        {
            if (MenuItem.Tag == null) return;
            foreach (DeviceCapability cap in this)
            {
                string capabilityName = cap.Capability.ToString();
                if (MenuItem.Tag.ToString() == capabilityName)
                {
                    MenuItem.Enabled = cap.Enabled;
                    MenuItem.Visible = cap.Visible;
                    MenuItem.Checked = cap.Checked;
                    if (cap.Text != String.Empty)
                        MenuItem.Text = cap.Text;
                    if (MenuItem.HasDropDownItems)
                    {
                        // Only ToolStripMenuItem children are visited; a separator or
                        // other item type is skipped here.
                        foreach (var v in MenuItem.DropDownItems.OfType<ToolStripMenuItem>())
                            SetCapabilities(v);
                    }
                    return;
                }
            }
            // Reached only when no entry matched, so any menu item whose capability the list does
            // not mention is hidden.
            MenuItem.Visible = false;
        }
        
        /// <summary>
        /// Returns the first entry for the capability, or null when there is none. The miss is
        /// printed only when debug printing is switched on in the settings.
        /// </summary>
        public DeviceCapability this[DeviceCapabilitiesEnum deviceCapabilityID]
        {
            get
            {
                DeviceCapability[] caps = this.Where(devicecapability => devicecapability.Capability == deviceCapabilityID).ToArray();
                if (caps.Length != 0) return caps[0];
                if (Settings.SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    Console.WriteLine(deviceCapabilityID + " was not found!");
                    Console.Out.Flush();
                }
                return null;
            }
        }
        /// <summary>
        /// Goes through the indexer, so a miss checked here also prints the debug message.
        /// </summary>
        public bool Contains(DeviceCapabilitiesEnum deviceCapabilityID)
        {
            return this[deviceCapabilityID] != null;
        }
    }  
}
