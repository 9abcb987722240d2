// Stand-in for the Windows Update Agent's COM API and its ProgID activation where there is no Windows: the catalogue is wu.tsv in
// the working folder, and installing clears error 28 in pnp.tsv for the devices that carry an installed driver's hardware ID.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

class Type { public static System.Type GetTypeFromProgID(string prog,bool throwOnError){ return System.Type.GetType(prog,throwOnError); } }

namespace Microsoft.Update {
  public class UpdateColl:List<Update> { public Update Item(int i){ return this[i]; } }
  public class Update { internal Dictionary<string,string> r; internal bool Downloaded; public Update InstallationBehavior=>this;
    public string Title=>r["Title"]; public string DriverHardwareID=>r["DriverHardwareID"]; public bool EulaAccepted=>r["EulaAccepted"]=="1"; public bool CanRequestUserInput=>r["CanRequestUserInput"]=="1"; }
  public class Result { public int ResultCode=2; public UpdateColl Updates; public bool RebootRequired; }
  public class Session { public string ClientApplicationID; public bool Online,AllowSourcePrompts; public UpdateColl Updates;
    public Session CreateUpdateSearcher(){ return this; } public Session CreateUpdateDownloader(){ return this; } public Session CreateUpdateInstaller(){ return this; }
    public Result Search(string criteria){ var u=new UpdateColl(); u.AddRange(Tsv.Read("wu.tsv").Where(r=>Tsv.Meets(r,criteria)).Select(r=>new Update{r=r})); return new Result{Updates=u}; }
    public Result Download(){ Updates.ForEach(u=>u.Downloaded=true); return new Result(); }
    public Result Install(){ if(Updates.Any(u=>!u.Downloaded)) return new Result{ResultCode=4}; var p=Tsv.Read("pnp.tsv");
      foreach(var d in p) if(d["HardwareID"].Split(' ').Intersect(Updates.Select(u=>u.DriverHardwareID),StringComparer.OrdinalIgnoreCase).Any()) d["ConfigManagerErrorCode"]="0";
      Tsv.Write("pnp.tsv",p); return new Result{RebootRequired=Updates.Any(u=>u.r["RebootRequired"]=="1")}; } }
}
