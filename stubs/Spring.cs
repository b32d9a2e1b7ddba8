// Replacement for Spring.NET, which the package registry here does not serve: a context that creates,
// once each, the objects that app.config's spring/objects section names by id and type.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;

namespace Spring.Context.Support
{
    public static class ContextRegistry
    {
        private static readonly ObjectsContext m_Context = new ObjectsContext();

        public static ObjectsContext GetContext()
        {
            return m_Context;
        }
    }

    public class ObjectsContext
    {
        private readonly Dictionary<string, object> m_Objects = new Dictionary<string, object>();

        public object GetObject(string sId)
        {
            lock (m_Objects)
            {
                if (!m_Objects.ContainsKey(sId))
                {
                    var types = (Dictionary<string, string>)ConfigurationManager.GetSection("spring/objects");
                    m_Objects[sId] = Activator.CreateInstance(Type.GetType(types[sId], true));
                }
                return m_Objects[sId];
            }
        }
    }

    //reads <objects><object id="..." type="..."/></objects> into id -> type name
    public class ObjectsSectionHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            var types = new Dictionary<string, string>();
            foreach (XmlNode node in section.SelectNodes("object"))
                types[node.Attributes["id"].Value] = node.Attributes["type"].Value;
            return types;
        }
    }
}
