using System;

namespace Zensaro.CytoIVD.QCHistory
{
    public class QCEntity
    {
        /// <summary>
        /// QC状态的名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// QC状态标识
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// QC状态值
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// 是否需要查阈值
        /// </summary>
        public bool Compare { set; get; }
        //阈值比较结果
        public string Status { get; set; }
        /// <summary>
        /// Every entity built in the shown processors uses String, and Value is always text.
        /// </summary>
        public System.TypeCode ValueType { get; set; }
        /// <summary>
        /// 数据来源于chp or cychp
        /// </summary>
        public DataFrom DataFrom { get; set; }
        /// <summary>
        /// zensaro-algorithm-param-apt-exoncn.cnstate.group1.cycle3 = csv(参数组group),参数名，参数值，QC状态标识ID, Description(出参数不作为记录使用)
        /// </summary>
        /// <param name="name">状态描述</param>
        /// <param name="id">状态标识 非dpw格式的用group1替代</param>
        /// <param name="value">状态值</param>
        /// <param name="type">状态值类型</param>
        /// <param name="dataFrom">chp or cychp</param>
        /// <param name="node">状态qc config中对应的节点</param>
        public QCEntity(string name, string id, string value, TypeCode type, DataFrom dataFrom, string node)
        {
            // Compare stays false and Status null until a threshold comparison sets them.
            this.Name = name;
            this.Id = id;
            this.Value = value;
            this.ValueType = type;
            this.DataFrom = dataFrom;
            this.Node = node;
        }
        /// <summary>
        /// For ARR entities, the ARR keys whose files supply the value; for result-file entities,
        /// the group used in the lookup.
        /// </summary>
        public string Node { get; set; }

    }
}
