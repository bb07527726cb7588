using System;

namespace Dorvitec.TCommons
{

    /// <summary>
    /// 定义一个属性结构，用于记录属性的Id,名称和数值类型
    /// </summary>
    public class Property
    {
        /// <summary>
        /// 标识
        /// </summary>
        private object id;

        /// <summary>
        /// 名称
        /// </summary>
        private object name;

        /// <summary>
        /// 数值类型
        /// </summary>
        /// <remarks>
        /// 数值类型必须是C#可识别，SQLServer可转移的数值类型。<br />
        /// 类似[decimal(4,0)]为精度有误差的类型，因此属性的Id类型不能为此种tyep类型。<br />
        /// 如[sys_id]即为[decimal(4,0)]的简易名称，若此类型是sys_id，<br />
        /// 则可将其type值转换为int型。
        /// </remarks>
        private object type;

        /// <summary>
        /// 取得属性的Id
        /// </summary>
        public object Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// 取得属性的名称
        /// </summary>
        public object Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// 取得属性的数值类型
        /// </summary>
        public object Type
        {
            get { return type; }
            // The setter enforces none of the type rules from the field remarks; any object
            // replaces the stored type.
            set { type = value; }
        }

        /// <summary>
        /// 新建一个属性
        /// </summary>
        /// <param name="id">标识</param>
        /// <param name="name">名称</param>
        /// <param name="type">数值类型</param>
        public Property(object id, object name, object type)
        {
            // Arguments are stored unchecked: null and objects of any runtime type are kept as
            // given, so each caller must convert Id and Type itself.
            this.id = id;
            this.name = name;
            this.type = type;
        }
    }
}
