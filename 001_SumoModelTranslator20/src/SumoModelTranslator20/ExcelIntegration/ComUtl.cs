/*
 * Converts late-bound COM objects from the spreadsheet side into typed table rows, then into
 * SumoCode property sets. A collection is walked by reading Count, fetching each Item by a 1-based
 * index through reflection, and passing each entry to a row converter that reads named properties.
 * Row objects then become SumoCode entries tagged with a $type. Any failure while walking a
 * collection is rethrown with an "SMT: " prefix, and the original is kept as the inner exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SumoModelTranslator20.ExcelIntegration
{
    internal static class ComUtl
    {
        /// <summary>
        /// Maps model name to value. ToDictionary throws on a null or duplicate name, so each model
        /// name must be unique.
        /// </summary>
        internal static Dictionary<string, string> ToModelCatalog(IEnumerable<Setting> models)
        {
            var res = models
                .ToDictionary(m => m.Name, a => a.Value)
                ;
            return res;
        }

        /// <summary>
        /// Copies the seven process-unit columns under keys that match the spreadsheet column
        /// captions. No $type is set here.
        /// </summary>
        internal static ProcessCodeReader.SumoCode ToSumoCode(this ProcessUnitTableEntry puEntry)
        {
            var res = new ProcessCodeReader.SumoCode();

            res.SetProperty("Unit component", puEntry.UnitComponent);
            res.SetProperty("Unit name", puEntry.UnitName);
            res.SetProperty("Reactive", puEntry.Reactive);
            res.SetProperty("InheritkinPAR", puEntry.InheritkinPAR);
            res.SetProperty("InheritequPAR", puEntry.InheritequPAR);
            res.SetProperty("InheritstoPAR", puEntry.InheritstoPAR);
            res.SetProperty("Models", puEntry.Models);

            return res;
        }

        /// <summary>
        /// The connection's Name becomes its Symbol, and the entry is tagged as an internal
        /// connection.
        /// </summary>
        internal static ProcessCodeReader.SumoCode ToSumoCode(this ConnectionTableEntry connectionEntry)
        {
            var res = new ProcessCodeReader.SumoCode();

            res.SetProperty("Symbol", connectionEntry.Name);
            res.SetProperty("From", connectionEntry.FromPort);
            res.SetProperty("To", connectionEntry.ToPort);
            res.SetProperty("$type", "Internal connection");

            return res;
        }

        internal static IList<ProcessUnitTableEntry> ConvertProcessUnitTable(object comObject)
        {
            return ComCollectionToTypedList(comObject, ConvertProcessUnitTableEntry);
        }

        internal static IList<ConnectionTableEntry> ConvertConnectionTable(object comObject)
        {
            return ComCollectionToTypedList(comObject, ConvertConnectionTableEntry);
        }

        internal static IList<Setting> ConvertModelList(object comObject)
        {
            return ComCollectionToTypedList(comObject, ConvertSetting);
        }

        /// <summary>
        /// Reads Name and the two nested collections. Failures while reading Name or fetching the
        /// collection objects are not prefixed, because they happen outside
        /// ComCollectionToTypedList. Only failures inside the per-item walk are wrapped.
        /// </summary>
        internal static UnitSetting ConvertUnitSetting(object comObject)
        {
            var ct = comObject.GetType();

            return new UnitSetting()
            {
                Name = GetProperty<string>(ct, "Name", comObject),
                Attributes = ComCollectionToTypedList(GetProperty<object>(ct, "Attributes", comObject), ConvertSetting),
                Handlings = ComCollectionToTypedList(GetProperty<object>(ct, "Handlings", comObject), ConvertSetting),
            };
        }

        /// <summary>
        /// All handlings share the single group key "Handling".
        /// </summary>
        internal static Utl.GroupedList<ProcessCodeReader.SumoCode> ConvertToHandlings(UnitSetting us)
        {
            var res = new Utl.GroupedList<ProcessCodeReader.SumoCode>();
            res.AddRange("Handling", us.Handlings.Select(h => ToHandling(h)));
            return res;
        }

        /// <summary>
        /// Attributes come back as a flat list in collection order, unlike handlings, which are
        /// grouped.
        /// </summary>
        internal static IList<ProcessCodeReader.SumoCode> ConvertToAttributes(UnitSetting us)
        {
            return us.Attributes.Select(ToAttribute).ToList();
        }

        private static ProcessCodeReader.SumoCode ToAttribute(Setting comSetting)
        {
            var res = new ProcessCodeReader.SumoCode();
            res.SetProperty("Symbol", comSetting.Name);
            res.SetProperty("Default", comSetting.Value);
            res.SetProperty("$type", "Attribute");

            return res;
        }

        /// <summary>
        /// Same shape as ToAttribute, but it also carries the row's Info, which ToAttribute drops.
        /// </summary>
        private static ProcessCodeReader.SumoCode ToHandling(Setting comSetting)
        {
            var res = new ProcessCodeReader.SumoCode();
            res.SetProperty("Symbol", comSetting.Name);
            res.SetProperty("Default", comSetting.Value);
            res.SetProperty("$type", "Handling");
            res.SetProperty("$info", comSetting.Info);

            return res;
        }

        /// <summary>
        /// Indexes run from 1 to Count inclusive, so a count of 3 fetches Item(1), Item(2) and
        /// Item(3), and a count of 0 gives an empty list. One argument array is reused and refilled
        /// on each pass. A null comObject fails inside the try and comes out as a wrapped
        /// exception.
        /// </summary>
        private static IList<TResult> ComCollectionToTypedList<TResult>(object comObject, Func<object, TResult> convert)
        {
            var results = new List<TResult>();
            try
            {
                var ct = comObject.GetType();
                var count = ct.InvokeMethod<int>("Count", comObject);

                var arg = new object[1];

                for (int i = 1; i <= count; i++)
                {
                    // argument must be provided as a one-element array.
                    arg[0] = i;
                    var entry = ct.InvokeMethod<object>("Item", comObject, arg);
                    results.Add(convert(entry));
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SMT: " + ex.Message, ex);
            }
            return results;
        }

        private static ProcessUnitTableEntry ConvertProcessUnitTableEntry(object comObject)
        {
            var ct = comObject.GetType();
            return new ProcessUnitTableEntry()
            {
                UnitComponent = ct.GetProperty<string>("UnitComponent", comObject),
                UnitName = ct.GetProperty<string>("UnitName", comObject),
                Models = ct.GetProperty<string>("Models", comObject),
                Reactive = ct.GetProperty<string>("Reactive", comObject),
                InheritkinPAR = ct.GetProperty<string>("InheritkinPAR", comObject),
                InheritstoPAR = ct.GetProperty<string>("InheritstoPAR", comObject),
                InheritequPAR = ct.GetProperty<string>("InheritequPAR", comObject)
            };
        }

        private static ConnectionTableEntry ConvertConnectionTableEntry(object comObject)
        {
            var ct = comObject.GetType();
            return new ConnectionTableEntry()
            {
                Name = ct.GetProperty<string>("Name", comObject),
                FromPort = ct.GetProperty<string>("FromPort", comObject),
                ToPort = ct.GetProperty<string>("ToPort", comObject),
            };
        }

        private static Setting ConvertSetting(object comObject)
        {
            var ct = comObject.GetType();
            return new Setting()
            {
                Name = ct.GetProperty<string>("Name", comObject),
                Value = ct.GetProperty<string>("Value", comObject),
                Info = ct.GetProperty<string>("Info", comObject)
            };
        }

        /// <summary>
        /// A late-bound property get through Type.InvokeMember, which works on COM objects whose
        /// members aren't known at compile time. The cast throws if the value isn't a T.
        /// </summary>
        private static T GetProperty<T>(this Type comObjectType, string memberName, object comObject)
        {
            return (T)comObjectType.InvokeMember(memberName, BindingFlags.GetProperty, null, comObject, null);
        }

        private static T InvokeMethod<T>(this Type comObjectType, string methodName, object comObject)
        {
            return InvokeMethod<T>(comObjectType, methodName, comObject, null);
        }

        /// <summary>
        /// The Count call passes null arguments through the overload above. Item receives the
        /// one-element index array.
        /// </summary>
        private static T InvokeMethod<T>(this Type comObjectType, string methodName, object comObject, object[] arguments)
        {
            return (T)comObjectType.InvokeMember(methodName, BindingFlags.InvokeMethod, null, comObject, arguments);
        }
    }
}
