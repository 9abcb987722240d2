// Stand-in for WMI (System.Management) where there is no Windows: the devices are the rows of pnp.tsv in the working folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management {
  static class Tsv {
    public static List<Dictionary<string,string>> Read(string f){ var l=File.ReadAllLines(f); var h=l[0].Split('\t'); return l.Skip(1).Select(x=>x.Split('\t')).Select(v=>h.Select((n,i)=>new{n,i}).ToDictionary(p=>p.n,p=>p.i<v.Length?v[p.i]:"")).ToList(); }
    public static void Write(string f,List<Dictionary<string,string>> r){ File.WriteAllLines(f,new[]{File.ReadAllLines(f)[0]}.Concat(r.Select(d=>string.Join("\t",d.Values)))); }
    public static bool Meets(Dictionary<string,string> r,string where){ return Regex.Split(where,@"\s+and\s+",RegexOptions.IgnoreCase).Select(t=>t.Split('=')).All(p=>r[p[0].Trim()]==p[1].Trim().Trim('\'')); }
  }
  public class ManagementObjectSearcher:IDisposable { string q; public ManagementObjectSearcher(string q){ this.q=q; }
    /// <summary>
    /// Unlike WMI, this stub ignores the queried class and selected properties, matching rows only
    /// on the WHERE clause's and-joined equalities; a query without WHERE throws here.
    /// </summary>
    public ManagementObjectCollection Get(){ var c=new ManagementObjectCollection(); c.AddRange(Tsv.Read("pnp.tsv").Where(r=>Tsv.Meets(r,Regex.Split(q,@"\s+WHERE\s+",RegexOptions.IgnoreCase)[1])).Select(r=>new ManagementObject{r=r})); return c; }
    public void Dispose(){} }
  public class ManagementObjectCollection:List<ManagementObject>,IDisposable { public void Dispose(){} }
  public class ManagementObject:IDisposable { internal Dictionary<string,string> r; public void Dispose(){}
    public object this[string n]{ get{ var v=r[n]; return v==""?null:n=="HardwareID"?v.Split(' '):n=="Present"?bool.Parse(v):(object)v; } } }
}
