/*
 * Defines the set of install change kinds as a serializable enum with explicit numeric values from
 * -1 to 15. Each member carries a Description attribute with readable text.
 */
#region Usings

using System;
using System.ComponentModel;

#endregion

namespace ClientLiteDR
{
    [Serializable]
    public enum eInstallChangeType
    {
        /// <summary>
        /// Because NO_CHANGE is -1, an unassigned field of this enum defaults to 0, which is
        /// INSTALL_REMOVE_OTHERS, not NO_CHANGE.
        /// </summary>
        [Description("Do nothing")] NO_CHANGE = -1,

        [Description("Install Remove Others")] INSTALL_REMOVE_OTHERS = 0,
        
        [Description("Install Only")] INSTALL_ONLY = 1,
        
        [Description("Remove these")] REMOVE = 2,
        
        [Description("Remove All")] REMOVE_ALL = 3,
        
        [Description("Reinstall if no others")] REINSTALL_IF_NONE = 4,
        
        /// <summary>
        /// The MMU group (5 to 9) puts "install, remove others" last at 9. The ISA group (11 to 15)
        /// puts it first at 11, in the same order as 0 to 4.
        /// </summary>
        [Description("Install this device into the MMUInstall table")] MMU_INSTALL = 5,
        
        [Description("Remove this device from the MMUInstall Table for this client")] MMU_REMOVE = 6,
        
        [Description("Remove all devices from this client in the MMUInstall table")] MMU_REMOVE_ALL = 7,
        
        [Description("Install this device into the MMUInstall table, leave other devices installed")] MMU_REINSTALL_IF_NONE = 8,
        
        [Description("MMU Install Remove Others")] MMU_INSTALL_REMOVE_OTHERS = 9,
        
        /// <summary>
        /// This sits between the MMU and ISA groups.
        /// </summary>
        [Description("Handset Only Vehicle Swap")] HSONLY_VEHICLESWAP = 10,
        
        [Description("ISA Install Remove Others")] ISA_INSTALL_REMOVE_OTHERS = 11,
        
        [Description("Install this device into the ISAInstall table")] ISA_INSTALL = 12,
        
        [Description("Remove this device from the ISAInstall table for this vehicle")] ISA_REMOVE = 13,
        
        [Description("Remove all devices from this vehicle in the ISAInstall table")] ISA_REMOVE_ALL = 14,
        
        [Description("Reinstall if no others in the ISAInstall table")] ISA_REINSTALL_IF_NONE = 15
    }
}
