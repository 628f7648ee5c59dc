/*
 * Reads active regions with the shared code 000000 from bz_xzdq and returns them as JSON arrays
 * whose value and label repeat dqid and dqmc. One method nests the regions into a tree by
 * recursion, and the other lists a parent's direct children.
 */
using CoreDLL;
using DBCore;
using Newtonsoft.Json.Linq;

namespace dbll
{
    /// <summary>Administrative regions (bz_xzdq).</summary>
    public static class bBzxzdq
    {
        /// <summary>The region tree below dqid, starting at administrative level <paramref name="level"/>.</summary>
        public static JArray xzdqDataLoad(string dqid, int level, string yhid)
        {
            JArray regions = DbHelper.QueryArr("select dqid as value,dqmc as label,dqid,dqid_f,dqmc,pybm,xzjb from " + ConfigSetting._US
                + ".dbo.bz_xzdq where zt=0 and ty=0 and yhid='000000' and dqid_f=" + DalBase.Literal(dqid) + " and xzjb=" + level + " order by dqid");
            foreach (JObject region in regions)
            {
                // One query runs per region, going down one administrative level at a time and
                // stopping where a level returns no rows.
                JArray children = xzdqDataLoad(region["dqid"].ToString(), level + 1, yhid);
                if (children.Count > 0)
                {
                    // A leaf gets no children key at all, not an empty array.
                    region.Add("children", children);
                }
            }
            return regions;
        }

        /// <summary>The regions directly under dqid.</summary>
        public static JArray xzdqListLoad(string dqid)
        {
            return DbHelper.QueryArr("select dqid as value,dqmc as label,dqid,dqid_f,dqmc,dqfhmc,xzjb,xzjbmc from " + ConfigSetting._US
                + ".dbo.bz_xzdq where zt=0 and ty=0 and yhid='000000' and dqid_f=" + DalBase.Literal(dqid) + " order by dqid");
        }
    }
}
