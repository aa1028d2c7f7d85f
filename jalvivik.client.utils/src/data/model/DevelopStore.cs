/*
 * Plain data for one store; GlobalsHelper.Login builds one instance per DevelopStore row.
 */
using System;

namespace jalvivik.client.data.model
{
    /// <summary>
    /// 冲印店
    /// </summary>
    public class DevelopStore
    {
        public Guid DevelopStoreId { get; set; }

        public string Name { get; set; }

        public string Phone { get; set; }

        public string MiniUrl { get; set; }
    }
}
