/*
 * Moves firmware, bootloader and wave-file images to attached devices on BackgroundWorker threads,
 * and holds the logging helpers. Each Start method builds a fresh worker only when none exists or
 * the last one is idle, hooks its DoWork, progress and completion handlers, and starts it. Each
 * DoWork method cuts a byte image into blocks, sends each as a packet and waits for a reply
 * packet. It checks that reply through m_CommandIn or m_BinaryImage once WaitForRxPacket returns
 * true, retrying a bounded number of times. Image workers report through e.Result, where a
 * positive value means success, while the wave worker raises its result event itself.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Timers;
using System.Threading;
using System.ComponentModel;
using System.Runtime;
using System.Text;
using System.Xml.Serialization;
using FTD2XX_NET;
using Newtonsoft.Json;
using System.Security.Cryptography;
using static L250_DLL.Protocol;



namespace L250_DLL
{
    public partial class L250
    {
        /// <summary>
        /// Completion handler for the log monitor worker. A cancelled run is treated as a reason to
        /// keep polling: the worker is restarted and the method returns before logging that it
        /// ended. Otherwise e.Result is raised through OnLogDownloadResult. A null e skips both
        /// branches and only logs the end.
        /// </summary>
        private void LogMonitorWorkerComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e != null)
            {
                if (e.Cancelled == true)
                {
                    Log(LogLevel.DEBUG, "Log Worker restarted");

                    //Restart worker to keep getting logs
                    StartLogMonitorWorker();
                    return;
                }
                else
                {
                    // The cast requires the log worker to have stored a LogDownloadResults value
                    // in e.Result.
                    OnLogDownloadResult(new LogDownloadArgs((LogDownloadResults)e.Result));
                }
            }
            Log(LogLevel.DEBUG, "Log Worker ended");
        }
        /// <summary>
        /// DoWork body for a local firmware update of m_fwUpdateDevice. It waits for the bootloader
        /// to start and polls for its boot-status packet. It then streams m_binaryImage in blocks
        /// from m_binaryStartAddress with a checked reply per block, and sends an app descriptor
        /// carrying the image sum. Finally it waits for the device to report a firmware version and
        /// broadcasts a slave-speak packet. e.Result is 100 on success, -1 if the boot-status
        /// packet never comes, -2 on a block check mismatch and -3 when a block reply never
        /// arrives.
        /// </summary>
        private void FwUpdateWorker(object sender, DoWorkEventArgs e)
        {
            // True only until the first block has been sent; it selects the send flag, the extra
            // WaitForTxPacket and the longer 900 ms reply timeout for that first send alone.
            bool bSendPacket = true;
            // Used by the boot-status poll and then, reset to 3, by each block's send loop. In the
            // poll a failed wait decrements it after the comparison, so six failed one-second
            // waits in a row leave it at -1, while a received packet stops the loop at once.
            int retries = 5;
            // Counts blocks sent, used only in log messages.
            int packetCount = 0;

            //Check Boot Version on device - if old camera or MMU bootloader sleep for 6 seconds, else sleep for 1
            int bootVersion = GetBootVersion(m_fwUpdateDevice);

            //Determine pause before checking for boot packet - this is just a question
            // of how long the boot loader takes to start up
            if (bootVersion < 2000 &&
               ((m_fwUpdateDevice == DeviceType.PRO_CAMERA_BOOTLOADER_DEVICE) ||
                (m_fwUpdateDevice == DeviceType.PRO_MMU_BOOTLOADER_DEVICE)))
            {
                //Because updating boot loader requires reset, and camera boot loader is slow on startup
                //Give enough time for bootloader to start serial parsers
                Thread.Sleep(6000);
            }
            else
            {
                // One second should be fine
                Thread.Sleep(1000);
            }


            while (!WaitForRxPacket(PacketType.PRO_PKT_TYPE_BOOT_STATUS, m_fwUpdateDevice, 1000) && (retries-- != 0)) ;
            // A count at zero or below after the poll ends the update with -1 before any block is
            // sent.
            if (0 >= retries)
            {
                e.Result = -1;
                Log(LogLevel.DEBUG, "FW Update Failed: Bootloader was detected, but stopped rx packets");
                return;
            }


            GenericPkt pkt = new GenericPkt();
            BinaryImage binImage = new BinaryImage();
            AppDescriptor appDesc;
            // Wrapping uint sum of the image bytes only, excluding the 0xFF padding of the last
            // block; it goes into the app descriptor as pcChecksum.
            uint checksum = 0;

            //Populate Packet for binary transmission
            pkt.pktPreamble.destDevice = m_fwUpdateDevice;
            pkt.pktPreamble.blockLength = binImage.BlockSize();
            pkt.pktPreamble.pktType = PacketType.PRO_PKT_TYPE_BINARY_IMAGE;
            // Cleared to 0 only for the final block, and still 0 when the app descriptor reuses
            // this preamble.
            pkt.pktPreamble.expectMorePackets = 1;

            //Initialize binary packet
            binImage.address = m_binaryStartAddress;
            binImage.isLastBlock = false;

            bwFwUpdate.ReportProgress(0);

            // Write index into binImage.binary. After each send it is set to -1 so the for loop's
            // increment brings it back to 0 for the next block.
            int block_byte_count = 0;
            for (uint i = 0; i < m_binaryImage.Length; i++, block_byte_count++)
            {
                // Bytes are summed as they are copied, so resending a block never counts them
                // twice.
                checksum += m_binaryImage[i];
                binImage.binary[block_byte_count] = m_binaryImage[i];

                // A block is sent when it is full or the image ends. With a 512-byte block, i =
                // 511 fills the first block; a 1300-byte image then sends at i = 1023 and finally
                // at i = 1299, whose block holds 276 real bytes.
                if (((block_byte_count + 1) % binImage.binaryLength == 0) ||
                    ((i + 1) == m_binaryImage.Length))
                {
                    if ((i + 1) == m_binaryImage.Length)
                    {
                        pkt.pktPreamble.expectMorePackets = 0;
                        binImage.isLastBlock = true;
                        // Steps past the final data byte so padding starts after it; with 276 real
                        // bytes in a 512-byte block, indexes 276 to 511 become 0xFF.
                        block_byte_count++;

                        while (block_byte_count < binImage.binaryLength)
                        {
                            binImage.binary[block_byte_count] = 0xFF;
                            block_byte_count++;
                        }
                    }

                    //Transmit Block
                    pkt.block = binImage.ToByteArray();

                    retries = 3;
                    packetCount++;
                    do
                    {
                        // The second argument is false only for the very first send of the update
                        // and true for every later block and resend.
                        SendPacket(ref pkt, !bSendPacket);
                        int rxTimeout = 500;
                        if (bSendPacket)
                        {
                            WaitForTxPacket();
                            // Flips once, so every later block and retry skips the transmit wait
                            // and uses the 500 ms reply timeout.
                            bSendPacket = !bSendPacket;
                            rxTimeout = 900;
                        }

                        // We're using 2.0 binary updates now - which means the checksum will be in a PRO_PKT_TYPE_BOOTLOADER_COMMAND packet, not the PRO_PKT_TYPE_BINARY_IMAGE
                        if (2000 <= GetDeviceVersion(m_fwUpdateDevice))
                        {
                            // From device version 2000 up, the reply is a bootloader command
                            // packet whose detail2 is checked below; no reply in time uses up one
                            // attempt.
                            if (!WaitForRxPacket(PacketType.PRO_PKT_TYPE_BOOTLOADER_COMMAND, m_fwUpdateDevice, rxTimeout))
                            {
                                Log(LogLevel.DEBUG, "Failed to recieve binary packet " + packetCount);
                                // Three attempts per block: retries goes 3 to 2 and then 1 on the
                                // first two failures, each continue resending the same block; the
                                // third failure reaches 0 and ends the worker with -3.
                                if ((retries -= 1) > 0)
                                {
                                    continue;
                                }
                                else
                                {
                                    e.Result = -3;
                                    return;
                                }
                            }

                        }
                        else // old bootloader, reply here in PRO_PKT_TYPE_BINARY_IMAGE
                        {
                            // Older bootloaders answer with a binary-image packet, compared byte
                            // by byte below.
                            if (!WaitForRxPacket(PacketType.PRO_PKT_TYPE_BINARY_IMAGE, m_fwUpdateDevice, rxTimeout))
                            {
                                Log(LogLevel.DEBUG, "Failed to recieve binary packet " + packetCount);
                                if ((retries -= 1) > 0)
                                {
                                    continue;
                                }
                                else
                                {
                                    e.Result = -3;
                                    return;
                                }
                            }

                        }


                        // Compares the sum of the whole buffer, padding included, with
                        // m_CommandIn.detail2; a final block of 276 real bytes in a 512-byte
                        // buffer adds 236 bytes of 0xFF to it.
                        if (2000 <= GetDeviceVersion(m_fwUpdateDevice))//update to new checksum mode
                        {
                            uint localSum = 0;
                            for (int i_sum = 0; i_sum < binImage.binaryLength; i_sum++)
                            {
                                localSum += binImage.binary[i_sum];
                            }
                            if (localSum != m_CommandIn.detail2)
                            {
                                Log(LogLevel.DEBUG, "Bad checksum on packet " + packetCount);
                                if ((retries -= 1) > 0)
                                {
                                    continue;
                                }
                                else
                                {
                                    e.Result = -2;
                                    return;
                                }
                            }
                        }
                        else // old bootloader
                        {
                            bool byteMismatch = false;
                            for (int i_sum = 0; i_sum < binImage.binaryLength; i_sum++)
                            {
                                // m_BinaryImage holds the echoed block, not the local binImage.
                                // The first differing offset is logged and costs one attempt, and
                                // the resend happens through the continue below; the last attempt
                                // ends with -2.
                                if (!(m_BinaryImage.binary[i_sum] == binImage.binary[i_sum]))
                                {
                                    Log(LogLevel.DEBUG, "Bad checksum on packet " + packetCount + ". Expected byte at offset " 
                                        + i_sum + ": " + binImage.binary[i_sum] + ", Rx: " + m_BinaryImage.binary[i_sum]);
                                    if ((retries -= 1) > 0)
                                    {
                                        byteMismatch = true;
                                        break;
                                    }
                                    else
                                    {
                                        e.Result = -2;
                                        return;
                                    }
                                }
                            }
                            if (byteMismatch)
                            {
                                continue;
                            }
                        }
                        // Reached only when the reply arrived and matched, moving on to the next
                        // block.
                        break;


                    } while (retries > 0);

                    //Reset for Next Block
                    block_byte_count = -1;
                    // Every block, the padded final one too, advances the target address by a full
                    // block length.
                    binImage.address += binImage.binaryLength;

                  
                    // Progress uses the index of the block's last byte: a 1000-byte image in
                    // 512-byte blocks reports 51 after the first block and 99 after the last; 100
                    // comes only after the post-transfer steps.
                    m_fwUpdateProgress = (int)(i * 100 / m_binaryImage.Length);
                    bwFwUpdate.ReportProgress(m_fwUpdateProgress);
                    
                }

            }

            //Send App Descriptor
            appDesc = new AppDescriptor();

            // The descriptor reuses the same packet object and is sent without waiting for any
            // reply.
            pkt.pktPreamble.pktType = PacketType.PRO_PKT_TYPE_APP_DESCRIPTOR;
            pkt.pktPreamble.blockLength = appDesc.BlockSize();
            appDesc.startAddress = m_binaryStartAddress;
            // endAddress is one past the last image byte and ignores padding; a start of 0x1000
            // with a 300-byte image gives 0x112C.
            appDesc.endAddress = (uint)(m_binaryStartAddress + m_binaryImage.Length);
            appDesc.pcChecksum = checksum;
            pkt.block = appDesc.ToByteArray();

            SendPacket(ref pkt);

            retries = 5;

            // A fresh zero-length slave-speak packet for the updated device's serial, sent during
            // the status polling below and broadcast at the end.
            pkt = new GenericPkt();
            pkt.pktPreamble.destDevice = m_fwUpdateDevice;
            pkt.pktPreamble.destSerial = GetDeviceSerial(m_fwUpdateDevice);
            pkt.pktPreamble.pktType = PacketType.PRO_PKT_TYPE_SLAVE_SPEAK;
            pkt.pktPreamble.expectMorePackets = 0;
            pkt.pktPreamble.blockLength = 0;
            // Each branch waits 3 s, zeroes the cached firmwareVersion for the matching device and
            // polls until it becomes nonzero or six 500 ms rounds pass, as retries is
            // predecremented from 5 to -1. The outcome does not change e.Result.
            if ((m_fwUpdateDevice == DeviceType.PRO_FC250_HANDSET_DEVICE) || m_fwUpdateDevice == DeviceType.PRO_HANDSET_BOOTLOADER_DEVICE)
            {
                Thread.Sleep(3000);
                handsetInfo.firmwareVersion = 0;

                do
                {
                    SendCommand(DeviceType.PRO_FC250_HANDSET_DEVICE, Commands.PRO_CMD_READ_HANDSET_STATUS_PKT);
                    SendPacket(ref pkt);
                    System.Threading.Thread.Sleep(500);

                } while (--retries >= 0 && handsetInfo.firmwareVersion == 0);
            }
            else if ((m_fwUpdateDevice == DeviceType.PRO_PAMV3_SAMPLER_DEVICE) || (m_fwUpdateDevice == DeviceType.PRO_PAMV3_SAMPLER_BOOTLOADER_DEVICE))
            {
                Thread.Sleep(3000);
                pamV3SamplerInfo.firmwareVersion = 0;

                do
                {
                    // The sampler is asked with the handset status command, addressed to the
                    // sampler device.
                    SendCommand(DeviceType.PRO_PAMV3_SAMPLER_DEVICE, Commands.PRO_CMD_READ_HANDSET_STATUS_PKT);
                    SendPacket(ref pkt);
                    System.Threading.Thread.Sleep(500);

                } while (--retries >= 0 && pamV3SamplerInfo.firmwareVersion == 0);
            }
            else if ((m_fwUpdateDevice == DeviceType.PRO_FC250_RELAY_DEVICE) || m_fwUpdateDevice == DeviceType.PRO_RELAY_BOOTLOADER_DEVICE)
            {
                // The relay branch sends nothing while waiting, and adds a further 5 s pause after
                // the poll.
                Thread.Sleep(3000);
                relayInfo.firmwareVersion = 0;
                do
                {
                    System.Threading.Thread.Sleep(500);

                } while (--retries >= 0 && relayInfo.firmwareVersion == 0);
                System.Threading.Thread.Sleep(5000);
            }
            else if ((m_fwUpdateDevice == DeviceType.PRO_FC250_CAMERA_DEVICE) || m_fwUpdateDevice == DeviceType.PRO_CAMERA_BOOTLOADER_DEVICE)
            {
                Thread.Sleep(3000);
                cameraInfo.firmwareVersion = 0;

                do
                {
                    SendCommand(DeviceType.PRO_FC250_CAMERA_DEVICE, Commands.PRO_CAM_CMD_READ_CAMERA_STATUS_PKT);
                    SendPacket(ref pkt);
                    System.Threading.Thread.Sleep(500);

                } while (--retries >= 0 && cameraInfo.firmwareVersion == 0);
            }
            else
            {
                // Every other device type lands here and waits on pamV3ControllerInfo without
                // sending any request.
                Thread.Sleep(3000);
                pamV3ControllerInfo.firmwareVersion = 0;

                do
                {
                    System.Threading.Thread.Sleep(500);

                } while (--retries >= 0 && pamV3ControllerInfo.firmwareVersion == 0);
            }

            // The same slave-speak packet, still carrying the updated device's serial, goes to the
            // broadcast device last.
            pkt.pktPreamble.destDevice = DeviceType.PRO_BROADCAST_DEVICE;
            pkt.pktPreamble.expectMorePackets = 0;
            SendPacket(ref pkt);

            Thread.Sleep(100);

            bwFwUpdate.ReportProgress(100);

            // Reaching here reports success whether or not a firmware version came back.
            e.Result = 100;
            return;
        }

        /// <summary>
        /// Runs when FwUpdateWorker returns: any positive result maps to SUCCESS, while zero or a
        /// negative code is logged with its value and mapped to FAIL.
        /// </summary>
        private void FwUpdateComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if ((int)e.Result > 0)
            {

                Log(LogLevel.DEBUG, "Firmware Update Successful.");
                OnFwUploadResult(new FwUploadArgs(FwUploadResults.SUCCESS));
            }
            else
            {

                Log(LogLevel.DEBUG, "Firmware Update Failed. Code: " + e.Result);
                OnFwUploadResult(new FwUploadArgs(FwUploadResults.FAIL));
            }
        }
        /// <summary>
        /// Starts an update only when no worker exists or the previous one has finished; a call
        /// while one is busy is silently ignored. Creating a new worker per run attaches each
        /// handler once per worker.
        /// </summary>
        private void StartFwUpdateWorker()
        {
            if (ReferenceEquals(bwFwUpdate, null) || !bwFwUpdate.IsBusy)
            {
                bwFwUpdate = new BackgroundWorker();
                bwFwUpdate.WorkerReportsProgress = true;
                bwFwUpdate.DoWork += new DoWorkEventHandler(FwUpdateWorker);
                bwFwUpdate.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FwUpdateComplete);
                bwFwUpdate.ProgressChanged += new ProgressChangedEventHandler(OnFwUpdateProgress);
                bwFwUpdate.RunWorkerAsync();
                Log(LogLevel.DEBUG, "FW update worker started");
            }
        }


        /// <summary>
        /// DoWork body that replaces a device's bootloader through a bootloader-update application.
        /// It waits for the application's status packet, streams m_bootBinaryImage from
        /// m_bootBinaryStartAddress, commands the transfer and waits for the status packet again.
        /// It then resets the device and expects a boot-status packet. Results: 100 on success, -1
        /// if the status packet is missing before or after the transfer, -2 on a checksum mismatch
        /// or when no boot-status packet follows the reset, -3 when a block reply is missing.
        /// </summary>
        private void BootUpdateWorker(object sender, DoWorkEventArgs e)
        {
            bool bSendPacket = true;
            int retries = 5;
            int packetCount = 0;

            // Depending on what we're updating, look for different packets to determine that bootloaders are ready
            PacketType packetTypeToDetect;
            Commands resetCommand;
            // Picks which status packet shows the update application is running, and which command
            // resets the device at the end; unlisted types expect a boot-status packet and use the
            // camera reset command.
            switch (m_bootUpdateDevice)
            {
                case DeviceType.PRO_HANDSET_BOOTLOADER_APPLICATION_DEVICE:
                    packetTypeToDetect = PacketType.PRO_PKT_TYPE_HANDSET_STATUS;
                    resetCommand = Commands.PRO_CMD_RESET;
                    break;

                case DeviceType.PRO_RELAY_BOOTLOADER_APPLICATION_DEVICE:
                    packetTypeToDetect = PacketType.PRO_PKT_TYPE_RELAY_STATUS;
                    resetCommand = Commands.PRO_CMD_TEST_WDT;
                    break;

                case DeviceType.PRO_CAMERA_BOOTLOADER_APPLICATION_DEVICE:
                    packetTypeToDetect = PacketType.PRO_PKT_TYPE_CAMERA_250_STATUS;
                    resetCommand = Commands.PRO_CAM_CMD_RESET;
                    break;

                case DeviceType.PRO_MMU_BOOTLOADER_APPLICATION_DEVICE:
                    packetTypeToDetect = PacketType.PRO_PKT_TYPE_MMU_STATUS;
                    resetCommand = Commands.PRO_CAM_CMD_RESET;
                    break;

                case DeviceType.PRO_PAMV3_SAMPLER_BOOTLOADER_APPLICATION_DEVICE:
                    packetTypeToDetect = PacketType.PRO_PKT_TYPE_PAMV3_SAMPLER_STATUS;
                    resetCommand = Commands.PRO_CMD_RESET;
                    break;                    

                default:
                    packetTypeToDetect = PacketType.PRO_PKT_TYPE_BOOT_STATUS;
                    resetCommand = Commands.PRO_CAM_CMD_RESET;
                    break;
            }

            // Acts as a single check: one 7.5 s wait, and failure returns -1 at once.
            while (!WaitForRxPacket(packetTypeToDetect, m_bootUpdateDevice, 7500))
            {
                e.Result = -1;
                Log(LogLevel.DEBUG, "Boot Update Failed: boot updater was detected, but stopped rx packets");
                return;
            }


            GenericPkt pkt = new GenericPkt();
            BinaryImage binImage = new BinaryImage();
            uint checksum = 0;

            //Populate Packet for binary transmission
            pkt.pktPreamble.destDevice = m_bootUpdateDevice;
            pkt.pktPreamble.blockLength = binImage.BlockSize();
            pkt.pktPreamble.pktType = PacketType.PRO_PKT_TYPE_BINARY_IMAGE;
            pkt.pktPreamble.expectMorePackets = 1;

            //Initialize binary packet
            binImage.address = m_bootBinaryStartAddress;
            binImage.isLastBlock = false;

            bwBootUpdate.ReportProgress(0);

            //First sending packet happens here
            bSendPacket = false;


            int block_byte_count = 0;
            for (uint i = 0; i < m_bootBinaryImage.Length; i++, block_byte_count++)
            {
                checksum += m_bootBinaryImage[i];
                binImage.binary[block_byte_count] = m_bootBinaryImage[i];

                if (((block_byte_count + 1) % binImage.binaryLength == 0) ||
                    ((i + 1) == m_bootBinaryImage.Length))
                {
                    if ((i + 1) == m_bootBinaryImage.Length)
                    {
                        pkt.pktPreamble.expectMorePackets = 0;
                        binImage.isLastBlock = true;
                        block_byte_count++;

                        while (block_byte_count < binImage.binaryLength)
                        {
                            binImage.binary[block_byte_count] = 0xFF;
                            block_byte_count++;
                        }
                    }

                    //Transmit Block
                    pkt.block = binImage.ToByteArray();

                    // Three attempts per block: a missing reply or a detail2 mismatch resends the
                    // same block via continue, and the third failure returns.
                    retries = 3;
                    packetCount++;
                    do
                    {
                        // Because bSendPacket was cleared before the loop, !bSendPacket is true
                        // here for every block, the first included.
                        SendPacket(ref pkt, !bSendPacket);

                        //Depending on requisite number of packets going out, somtimes we wait for expect packet, sometimes we do not//
                        if (bSendPacket)
                        {
                            WaitForTxPacket();
                            bSendPacket = !bSendPacket;

                            if (!WaitForRxPacket(PacketType.PRO_PKT_TYPE_COMMAND, m_bootUpdateDevice, 900))
                            {
                                Log(LogLevel.DEBUG, "Failed to recieve binary packet " + packetCount);
                                if ((retries -= 1) > 0)
                                {
                                    continue;
                                }
                                else
                                {
                                    e.Result = -3;
                                    return;
                                }
                            }
                        }
                        else
                        {
                            if (!WaitForRxPacket(PacketType.PRO_PKT_TYPE_COMMAND, m_bootUpdateDevice, 500))
                            {
                                Log(LogLevel.DEBUG, "Failed to recieve binary packet " + packetCount);
                                if ((retries -= 1) > 0)
                                {
                                    continue;
                                }
                                else
                                {
                                    e.Result = -3;
                                    return;
                                }
                            }
                        }

                        // detail2 must equal the sum of the full buffer, so a final block's 0xFF
                        // padding counts toward it.
                        uint localSum = 0;
                        for (int i_sum = 0; i_sum < binImage.binaryLength; i_sum++)
                        {
                            localSum += binImage.binary[i_sum];
                        }
                        if (localSum != m_CommandIn.detail2)
                        {
                            Log(LogLevel.DEBUG, "Bad checksum on packet " + packetCount);
                            if ((retries -= 1) > 0)
                            {
                                continue;
                            }
                            else
                            {
                                e.Result = -2;
                                return;
                            }
                        }

                        break;

                    } while (retries > 0);

                    //Reset for Next Block
                    block_byte_count = -1;
                    // Advances by a whole block, even after the padded final one.
                    binImage.address += binImage.binaryLength;

                    m_bootUpdateProgress = (int)(i * 100 / m_bootBinaryImage.Length);
                    bwBootUpdate.ReportProgress(m_bootUpdateProgress);
                }

            }

            //Send Command to Transfer to bootloader
            SendCommand(m_bootUpdateDevice, Commands.PRO_CMD_TRANSFER_BOOTLOADER, true, 0, 0, 0, false, true);

            //Wait till packet successfully received
            WaitForTxPacket();


            // After the transfer command the application must still report its status within 15 s,
            // or the worker returns -1.
            if (!WaitForRxPacket(packetTypeToDetect, m_bootUpdateDevice, 15000))
            {
                e.Result = -1;
                Log(LogLevel.DEBUG, "Boot Update Failed: boot updater was detected, but stopped rx packets after tranfer of bootloader");
                return;
            }

            Thread.Sleep(500);

            //Send Reset Packet
            SendCommand(m_bootUpdateDevice, resetCommand, false, 0, 0, 0, false, true);

            //Wait till packet successfully received
            WaitForTxPacket();

            //Give device time to launch bootloader
            Thread.Sleep(500);

            // A boot-status packet within 6 s counts as the bootloader having started; its absence
            // returns -2, the same code as a checksum mismatch.
            if (!WaitForRxPacket(PacketType.PRO_PKT_TYPE_BOOT_STATUS, m_bootUpdateDevice, 6000))
            {
                e.Result = -2;
                Log(LogLevel.DEBUG, "Boot Update Failed: failed to launch bootloader");
                return;
            }
            else
            {
                bwBootUpdate.ReportProgress(100);
                e.Result = 100;
                return;
            }

        }

        /// <summary>
        /// Maps BootUpdateWorker's result as the firmware handler does: positive is SUCCESS,
        /// anything else is FAIL with the code logged.
        /// </summary>
        private void BootUpdateComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if ((int)e.Result > 0)
            {

                Log(LogLevel.DEBUG, "Bootloader Update Successful.");
                OnBootUploadResult(new BootUploadArgs(BootUploadResults.SUCCESS));
            }
            else
            {

                Log(LogLevel.DEBUG, "Bootloader Update Failed. Code: " + e.Result);
                OnBootUploadResult(new BootUploadArgs(BootUploadResults.FAIL));
            }
        }
        /// <summary>
        /// Same guard as the firmware starter: a new worker is made only when none exists or the
        /// last one is idle.
        /// </summary>
        private void StartBootUpdateWorker()
        {
            if (ReferenceEquals(bwBootUpdate, null) || !bwBootUpdate.IsBusy)
            {
                bwBootUpdate = new BackgroundWorker();
                bwBootUpdate.WorkerReportsProgress = true;
                bwBootUpdate.DoWork += new DoWorkEventHandler(BootUpdateWorker);
                bwBootUpdate.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BootUpdateComplete);
                bwBootUpdate.ProgressChanged += new ProgressChangedEventHandler(OnBootUpdateProgress);
                bwBootUpdate.RunWorkerAsync();
                Log(LogLevel.DEBUG, "Bootloader update worker started");
            }
        }

        /// <summary>
        /// DoWork body that sends m_remoteBinaryImage to the handset identified by
        /// handsetInfo.serial, with no bootloader handshake first. Each block waits for a command
        /// reply whose detail2 must equal the block's byte sum. Any failure restarts the whole
        /// image from m_remoteBinaryStartAddress. Results: 100 on success, -3 when replies stop, -2
        /// on a final checksum mismatch.
        /// </summary>
        private void RemoteFwUploadWorker(object sender, DoWorkEventArgs e)
        {
            // Not reset by a restart, so only the first block of the first pass uses the 900 ms
            // reply wait.
            bool bSendPacket = true;
            // One budget for the whole upload, never reset on success: the first four failures
            // restart the upload (5 down to 1) and the fifth returns an error.
            int retries = 5;
            int packetCount = 0;

            uint localSum = 0;

            GenericPkt pkt = new GenericPkt();
            BinaryImage binImage = new BinaryImage();
            uint checksum = 0;

            //Populate Packet for binary transmission
            pkt.pktPreamble.destDevice = DeviceType.PRO_FC250_HANDSET_DEVICE;
            pkt.pktPreamble.destSerial = (uint)handsetInfo.serial;
            pkt.pktPreamble.blockLength = binImage.BlockSize();
            pkt.pktPreamble.pktType = PacketType.PRO_PKT_TYPE_BINARY_IMAGE;

            bwRemoteFwUpload.ReportProgress(0);

            // Set by a failed block to break out of the block loop and rerun it from the first
            // block.
            bool restartUpload;
            do
            {
                restartUpload = false;

                //Initialize binary packet; a restart after the last block begins again with full, non-final blocks
                pkt.pktPreamble.expectMorePackets = 1;
                binImage.isLastBlock = false;
                // The final-block length below is derived from i % 512, so every pass must cut
                // blocks at 512.
                binImage.binaryLength = 512;
                binImage.address = m_remoteBinaryStartAddress;



                int block_byte_count = 0;
                for (uint i = 0; i < m_remoteBinaryImage.Length; i++, block_byte_count++)
                {
                    checksum += m_remoteBinaryImage[i];
                    binImage.binary[block_byte_count] = m_remoteBinaryImage[i];

                    if (((block_byte_count + 1) % binImage.binaryLength == 0) ||
                        ((i + 1) == m_remoteBinaryImage.Length))
                    {
                        if ((i + 1) == m_remoteBinaryImage.Length)
                        {
                            pkt.pktPreamble.expectMorePackets = 0;
                            binImage.isLastBlock = true;
                            block_byte_count++;

                            while (block_byte_count < binImage.binaryLength)
                            {
                                binImage.binary[block_byte_count] = 0xFF;
                                block_byte_count++;
                            }
                            // The final block's length becomes its real byte count, after the
                            // padding was written using the old 512. A 1300-byte image ends at i =
                            // 1299, giving 1299 % 512 + 1 = 276; an exact multiple such as 1024
                            // gives 511 + 1 = 512.
                            binImage.binaryLength = (ushort)((i % 512) + 1);
                        }
                        else
                        {
                            // Non-final blocks always carry 512 bytes.
                            binImage.binaryLength = 512;
                        }

                        //Transmit Block
                        pkt.block = binImage.ToByteArray();

                        packetCount++;
                        // The second argument is false only for the first send; restarts keep it
                        // true.
                        SendPacket(ref pkt, !bSendPacket);

                        //Depending on requisite number of packets going out, somtimes we wait for expect packet, sometimes we do not//

                        if (bSendPacket)
                        {
                            WaitForTxPacket();
                            bSendPacket = !bSendPacket;

                            // On a missing reply, wait 50 ms and restart from the first block if
                            // budget remains, otherwise return -3.
                            if (!WaitForRxPacket(PacketType.PRO_PKT_TYPE_COMMAND, DeviceType.PRO_FC250_HANDSET_DEVICE, 900))
                            {
                                Log(LogLevel.DEBUG, "Failed to recieve binary packet " + packetCount);
                                if ((retries -= 1) > 0)
                                {
                                    // Slow down next packet
                                    Thread.Sleep(50);
                                    restartUpload = true;
                                    break;
                                }
                                else
                                {
                                    e.Result = -3;
                                    return;
                                }
                            }

                        }
                        else
                        {
                            if (!WaitForRxPacket(PacketType.PRO_PKT_TYPE_COMMAND, DeviceType.PRO_FC250_HANDSET_DEVICE, 500))
                            {
                                Log(LogLevel.DEBUG, "Failed to recieve binary packet " + packetCount);
                                if ((retries -= 1) > 0)
                                {
                                    // Slow down next packet
                                    Thread.Sleep(50);
                                    restartUpload = true;
                                    break;
                                }
                                else
                                {
                                    e.Result = -3;
                                    return;
                                }
                            }

                        }
                        // Sums only binaryLength bytes, so here the final block's 0xFF padding is
                        // left out of the comparison.
                        localSum = 0;
                        for (int i_sum = 0; i_sum < binImage.binaryLength; i_sum++)
                        {
                            localSum += binImage.binary[i_sum];
                        }
                        if (localSum != m_CommandIn.detail2)
                        {
                            Log(LogLevel.DEBUG, "Bad checksum on packet " + packetCount);
                            if ((retries -= 1) > 0)
                            {
                                restartUpload = true;
                                break;
                            }
                            else
                            {
                                e.Result = -2;
                                return;
                            }
                        }

                        //Reset for Next Block
                        block_byte_count = -1;
                        // The final block advances the address only by its real length, though no
                        // block follows it.
                        binImage.address += binImage.binaryLength;

                        // After a restart, progress falls back toward 0 as the first blocks are
                        // resent.
                        m_RemotefwUploadProgress = (int)(i * 100 / m_remoteBinaryImage.Length);
                        bwRemoteFwUpload.ReportProgress(m_RemotefwUploadProgress);
                    }

                }
            } while (restartUpload);
            // An empty image skips the block loop and reports success without sending anything.
            bwRemoteFwUpload.ReportProgress(100);
            e.Result = 100;
            return;
        }

        /// <summary>
        /// Maps the remote upload result as the other handlers do, raised through
        /// OnRemoteFwUploadResult.
        /// </summary>
        private void RemoteFwUploadComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if ((int)e.Result > 0)
            {

                Log(LogLevel.DEBUG, "Remote Firmware Upload Successful.");
                OnRemoteFwUploadResult(new FwUploadArgs(FwUploadResults.SUCCESS));
            }
            else
            {

                Log(LogLevel.DEBUG, "Remote Firmware Upload Failed. Code: " + e.Result);
                OnRemoteFwUploadResult(new FwUploadArgs(FwUploadResults.FAIL));
            }
        }
        /// <summary>
        /// Same guard as the other starters; its log text is the same as the local firmware
        /// starter's.
        /// </summary>
        private void StartRemoteFwUploadWorker()
        {
            if (ReferenceEquals(bwRemoteFwUpload, null) || !bwRemoteFwUpload.IsBusy)
            {
                bwRemoteFwUpload = new BackgroundWorker();
                bwRemoteFwUpload.WorkerReportsProgress = true;
                bwRemoteFwUpload.DoWork += new DoWorkEventHandler(RemoteFwUploadWorker);
                bwRemoteFwUpload.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RemoteFwUploadComplete);
                bwRemoteFwUpload.ProgressChanged += new ProgressChangedEventHandler(OnRemoteFwUploadProgress);
                bwRemoteFwUpload.RunWorkerAsync();
                Log(LogLevel.DEBUG, "FW update worker started");
            }
        }


        /// <summary>
        /// DoWork body that sends m_waveFile to the camera as numbered wave-transfer packets. Each
        /// packet holds up to WaveDataSize() bytes plus the file name, its number, the total and a
        /// 16-bit sum of its data. Each packet must be answered by a command packet within 900 ms.
        /// It raises OnWaveFileUploadResult itself from the worker thread, which is why the
        /// completion handler is empty.
        /// </summary>
        private void WaveUploadWorker(object sender, DoWorkEventArgs e)
        {
            GenericPkt pkt = new GenericPkt();
            WaveFileData waveData = new WaveFileData();

            // Per-packet UInt16 sum of data bytes, reset before each packet; it wraps past 65535.
            UInt16 writeChkSum = 0;
            UInt16 packetChkSumByte = 0;
            // Holds the number of the last packet, not the packet count.
            UInt16 totalPackets = 0;
            UInt16 packetNumber = 0;
            // Consecutive missed replies allowed; reset to 5 after every acknowledged packet.
            int retries = 5;
            UInt16 dataCount = 0;
            uint waveDataByteIndex = 0;
            uint waveFileByteIndex = 0;
            bool bSendPacket = true;
            bool isDone = false;

            bwWaveFileUpload.ReportProgress(0);

            // The zero-based number of the last packet: with 100-byte packets a 250-byte file
            // gives 249 / 100 = 2, so packets 0, 1 and 2 carry 100, 100 and 50 bytes. An empty
            // file gives -1 / 100, which C# truncates to 0.
            totalPackets = (ushort)((m_waveFile.Length - 1) / waveData.WaveDataSize());

            packetNumber = 0;
            //Populate Packet for binary transmission
            pkt.pktPreamble.destDevice = DeviceType.PRO_FC250_CAMERA_DEVICE;
            pkt.pktPreamble.destSerial = GetDeviceSerial(DeviceType.PRO_FC250_CAMERA_DEVICE);
            pkt.pktPreamble.blockLength = waveData.BlockSize();
            pkt.pktPreamble.pktType = PacketType.PRO_PKT_TYPE_WAVE_TRANSFER;
            waveData.totalPackets = totalPackets;
            // ASCII encoding turns characters outside ASCII into '?' before the name is copied
            // byte by byte into fileName.
            byte[] waveFileNameByteArray = System.Text.Encoding.ASCII.GetBytes(m_waveFileName);

            for (int i = 0; i < waveFileNameByteArray.Length; i++)
            {
                waveData.fileName[i] = waveFileNameByteArray[i];
            }

            bSendPacket = true;
            waveFileByteIndex = 0;

            while (!isDone)
            {
                dataCount = 0;
                writeChkSum = 0;
                // Only the packet numbered totalPackets is marked as the last one.
                pkt.pktPreamble.expectMorePackets = (ushort)((packetNumber == totalPackets) ? 0 : 1);
                waveData.packetNumber = packetNumber;

                // Fills the next slice of the file, continuing from waveFileByteIndex, which
                // carries over between packets, until the slice is full or the file ends.
                for (waveDataByteIndex = 0; (waveFileByteIndex < m_waveFile.Length) && (waveDataByteIndex < waveData.WaveDataSize()); waveDataByteIndex++, waveFileByteIndex++)
                {
                    writeChkSum += m_waveFile[waveFileByteIndex];
                    packetChkSumByte += m_waveFile[waveFileByteIndex];
                    dataCount++;
                    waveData.waveData[waveDataByteIndex] = m_waveFile[waveFileByteIndex];

                    if ((waveFileByteIndex < m_waveFile.Length) == false)
                    {

                        isDone = true;
                    }
                }

                waveData.dataCount = dataCount;
                waveData.waveChecksum = writeChkSum;

                pkt.block = waveData.ToByteArray();

                // The first packet is sent with the flag false and waits up to 2 s for
                // transmission; later packets use SendPacket's default and skip that wait.
                if (bSendPacket == true)
                {
                    //First packet is not interleaved//
                    bSendPacket = false;
                    SendPacket(ref pkt, false);
                    WaitForTxPacket(2000);
                }
                else
                {
                    //Because link is full, ack is required for every packet//
                    SendPacket(ref pkt);
                }

                // Every packet, the first included, needs a command reply from the camera within
                // 900 ms.
                if (!WaitForRxPacket(PacketType.PRO_PKT_TYPE_COMMAND, DeviceType.PRO_FC250_CAMERA_DEVICE, 900))
                {

                    Log(LogLevel.DEBUG, "Failed to recieve wave data ack " + packetNumber);
                    // Post-decrement: the check sees 5, 4 and so on down to 0, so the sixth
                    // consecutive miss ends the upload with 0 and raises FAIL directly.
                    if ((retries--) <= 0)
                    {
                        e.Result = 0;


                        Log(LogLevel.DEBUG, "Wave File Upload Failed. Code: " + e.Result);
                        OnWaveFileUploadResult(new WaveFileUploadArgs(WaveFileUploadResults.FAIL));
                        return;
                    }
                }
                else
                {
                    retries = 5;
                    packetNumber++;
                    // Done once the packet numbered totalPackets is acknowledged; with packets 0
                    // to 2, acknowledging packet 2 makes the number 3.
                    if (totalPackets < packetNumber)
                    {
                        isDone = true;
                        bwWaveFileUpload.ReportProgress(100);
                        e.Result = 100;

                        Log(LogLevel.DEBUG, "Wave File Upload Successful.");
                        OnWaveFileUploadResult(new WaveFileUploadArgs(WaveFileUploadResults.SUCCESS));
                        return;
                    }
                }
                // The 100L makes the product long; 150 of 250 bytes sent gives 60.
                m_waveFileUploadProgress = (int)(waveFileByteIndex * 100L / m_waveFile.Length);

                bwWaveFileUpload.ReportProgress(m_waveFileUploadProgress);
            }
            // If the loop ends without returning, the upload is reported as failed with -1.
            bwWaveFileUpload.ReportProgress(100);
            e.Result = -1;

            Log(LogLevel.DEBUG, "Wave File Upload Failed. Code: " + e.Result);
            WaveFileUploadArgs ab = new WaveFileUploadArgs(WaveFileUploadResults.FAIL);
            OnWaveFileUploadResult(ab);
            return;
        }

        /// <summary>
        /// Left empty because the wave worker reports its own result.
        /// </summary>
        private void WaveUploadComplete(object sender, RunWorkerCompletedEventArgs e)
        {
        }
        /// <summary>
        /// Same guard as the other starters: a new worker only when none exists or the last one is
        /// idle.
        /// </summary>
        private void StartWaveUploadWorker()
        {
            if (ReferenceEquals(bwWaveFileUpload, null) || !bwWaveFileUpload.IsBusy)
            {
                bwWaveFileUpload = new BackgroundWorker();
                bwWaveFileUpload.WorkerReportsProgress = true;
                bwWaveFileUpload.DoWork += new DoWorkEventHandler(WaveUploadWorker);
                bwWaveFileUpload.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WaveUploadComplete);
                bwWaveFileUpload.ProgressChanged += new ProgressChangedEventHandler(OnWaveFileUploadProgress);
                bwWaveFileUpload.RunWorkerAsync();
                Log(LogLevel.DEBUG, "Wave File Upload worker started");
            }
        }


        /// <summary>
        /// Sets the threshold Log compares against; messages whose level is at or below it are
        /// written.
        /// </summary>
        public void SetLogLevel(LogLevel level)
        {
            m_logLevel = level;
        }

        /// <summary>
        /// Logs ret at DEBUG with an optional prefix and returns it unchanged, so it can wrap a
        /// return value inline.
        /// </summary>
        public int LogReturn(int ret, string log = "")
        {
            Log(LogLevel.DEBUG, log + " return code: " + ret);
            return ret;
        }

        /// <summary>
        /// Writes to the console and raises OnWriteLLF only when level does not exceed m_logLevel;
        /// an empty message still produces a blank line and an event.
        /// </summary>
        public void Log(LogLevel level, string log = "")
        {
            if (m_logLevel >= level)
            {
                Console.WriteLine(log);
                OnWriteLLF(new WriteLLFArgs(log));
            }
        }

    }
}
