/*
 * Finds present Plug and Play devices with error code 28 whose hardware IDs match a fixed USB
 * serial-adapter pattern. Only with --offer and two confirmations does it search Windows Update
 * online for drivers for those exact IDs and install them. Missing builds the ID set that gates
 * the run and filters updates, and runs again afterwards to check the result. Exits 0 when nothing
 * is missing, 4 on decline or any failure, 3010 when a reboot is needed, and 10 on a failed
 * self-test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows.Forms;

class DriverMatch {
  /// <summary>
  /// Matches a whole ID: USB with one of three vendor IDs and a four-hex-digit product ID, or
  /// FTDIBUS with optional COMPORT&amp; and + or &amp; before PID; null counts as empty and fails.
  /// </summary>
  static bool Known(string s){ return Regex.IsMatch(s??"", @"^(USB\\VID_(10C4|0403|067B)&PID_[0-9A-F]{4}(&[A-Z0-9_]+)*|FTDIBUS\\(?:COMPORT&)?VID_0403[+&]PID_[0-9A-F]{4}.*)$", RegexOptions.IgnoreCase); }
  /// <summary>
  /// Skips devices not present; the case-insensitive set merges duplicate IDs.
  /// </summary>
  static HashSet<string> Missing(){ var s=new HashSet<string>(StringComparer.OrdinalIgnoreCase); using(var q=new ManagementObjectSearcher("SELECT HardwareID,Present,ConfigManagerErrorCode FROM Win32_PnPEntity WHERE ConfigManagerErrorCode=28")) using(var r=q.Get()) foreach(ManagementObject o in r) using(o){ if(!Equals(o["Present"],true)) continue; foreach(string id in (o["HardwareID"] as string[]??new string[0]).Where(Known)) s.Add(id); } return s; }
  static object Com(string prog){ return Activator.CreateInstance(Type.GetTypeFromProgID(prog,true)); }
  static bool Ask(string msg){ return MessageBox.Show(msg,"雷达 USB 驱动",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2)==DialogResult.Yes; }
  [STAThread] static int Main(string[] args){ try {
    if(args.Length==1 && args[0]=="--self-test") return Known("USB\\VID_10C4&PID_EA60") && Known("USB\\VID_067B&PID_2303") && Known("FTDIBUS\\COMPORT&VID_0403&PID_6001") && !Known("USB\\CLASS_02") && !Known("PCI\\VID_0403&PID_6001")?0:10;
    var missing=Missing(); if(missing.Count==0) return 0;
    // Without --offer, a missing driver is only reported as 4.
    if(!(args.Length==1 && args[0]=="--offer")) return 4;
    if(!Ask("发现缺少驱动的 USB 转接设备：\n"+string.Join("\n",missing.Take(6))+"\n\n是否通过本机配置的 Windows 更新服务联网查找？只处理硬件 ID 完全匹配的串口驱动，不更新其他设备。")) return 4;
    dynamic session=Com("Microsoft.Update.Session"); session.ClientApplicationID="dravetix Radar USB";
    dynamic searcher=session.CreateUpdateSearcher(); searcher.Online=true; dynamic found=searcher.Search("IsInstalled=0 and IsHidden=0 and Type='Driver'");
    // 2 is the Windows Update succeeded result code.
    if((int)found.ResultCode!=2) return 4;
    var selected=new HashSet<string>(StringComparer.OrdinalIgnoreCase); var names=new List<string>(); dynamic collection=Com("Microsoft.Update.UpdateColl");
    // Keeps the first update per missing ID, skipping any with an unaccepted licence or that may
    // request user input.
    for(int i=0;i<(int)found.Updates.Count;i++){ dynamic u=found.Updates.Item(i); string id=(string)u.DriverHardwareID; if(!missing.Contains(id)||selected.Contains(id)) continue; if(!(bool)u.EulaAccepted || (bool)u.InstallationBehavior.CanRequestUserInput) continue; collection.Add(u); selected.Add(id); names.Add((string)u.Title); }
    if((int)collection.Count==0) return 4; if(!Ask("是否下载并安装以下 Windows 驱动？\n"+string.Join("\n",names))) return 4;
    // Source prompts are off so installation runs unattended.
    dynamic dl=session.CreateUpdateDownloader(); dl.Updates=collection; if((int)dl.Download().ResultCode!=2) return 4; dynamic ins=session.CreateUpdateInstaller(); ins.Updates=collection; ins.AllowSourcePrompts=false; dynamic inr=ins.Install(); if((int)inr.ResultCode!=2) return 4; if((bool)inr.RebootRequired) return 3010; return Missing().Count==0?0:4;
  } catch { return 4; } }
}
