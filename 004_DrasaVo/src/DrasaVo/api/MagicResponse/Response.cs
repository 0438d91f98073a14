/*
 * Carries the outcome of an operation as a success flag with an opposite fail flag, a message, an
 * error text and an untyped data payload. These values are read and written through same-named
 * getter and setter overloads, or set in one go by the constructors and Assign. Its main work is
 * dataTo, which converts the payload into a requested type. It classifies the payload's runtime
 * type and the target type, joins them into a pair key such as "table->list", and then returns the
 * payload, parses it, or copies values by name through reflection between properties, DataTable
 * columns and list items. Pairs with no conversion raise an Exception naming both types.
 */
namespace MagicResponse
{
    using System;
    using System.Data;
    using System.Reflection;
    using System.Collections.Generic;
    using System.Collections;

    /// <summary>
    ///   * ** ***** ******** ************* *********************
    /// *************    Objeto de respostas padrão     ***********
    ///   * ** ***** ******** ************* *********************
    /// </summary>
    public class Response : IResponse
    {
        /// <summary>
        /// Every constructor, setter and Assign overload writes suc and fai as opposites, so
        /// callers may test either one.
        /// </summary>
        private bool suc;
        private bool fai;
        private object dat;
        private string mes;
        private string err;

        /// <summary>
        /// A new Response starts as a failure with both message and error set to "error"; the other
        /// constructors leave the fields they don't set null.
        /// </summary>
        public Response()
        {
            suc = false;
            fai = true;
            mes = "error";
            err = "error";
        }

        public Response(bool success) {
            suc = success;
            fai = !success;
        }

        /// <summary>
        /// Unlike the three-argument constructor and Assign(bool, string), this leaves the error
        /// text null.
        /// </summary>
        public Response(bool success, string message) {
            suc = success;
            fai = !success;
            mes = message;
        }

        /// <summary>
        /// The message is also stored as the error text, so error() returns it whether or not
        /// success is true.
        /// </summary>
        public Response(bool success, string message, object data) {
            suc = success;
            fai = !success;
            mes = message;
            err = message;
            dat = data;
        }

        public bool success() { return suc; }

        public void success(bool success){
            suc = success;
            fai = !success;
        }

        public bool fail() { return fai; }

        public void fail(bool fail) {
            fai = fail;
            suc = !fail;
        }

        public object data() { return dat; }

        public void data(object data) { dat = data; }

        /// <summary>
        /// Returns the payload converted to tipo, or null when the payload is null or a DataTable
        /// source has no rows. Several paths return the payload object itself rather than a copy.
        /// </summary>
        public dynamic dataTo<tipo>() {
            string exception = string.Empty;
            IList retList = null;
            string type = null;
            dynamic objReturn = null;
            if (dat != null) {
                bool isint = false;
                bool isString = false;
                bool isDataTable = false;
                bool isCustom = false;

                // Classifies the source by runtime type name: Int32, String and DataTable have
                // their own paths, and everything else, including any List, counts as custom.
                switch (dat.GetType().Name.ToLower()) {
                    case "int32": isint = true; break;
                    case "string": isString = true; break;
                    case "datatable": isDataTable = true; break;
                    default: isCustom = true; break;
                }

                Boolean toList = false;
                Boolean toIntSql = false;
                Boolean toDataTable = false;
                Boolean toDefault = false;
                Boolean toStringSql = false;
                string txList = "";

                // String and Int32 are matched by name because string has no parameterless
                // constructor. Any other tipo is instantiated here, which needs a parameterless
                // constructor, and that instance is the target the table->custom and
                // custom->custom paths fill.
                switch (typeof(tipo).Name.ToLower()) {
                    case "string": type = "String"; break;
                    case "int32": type = "Int32"; break;
                    default:
                        objReturn = (tipo)Activator.CreateInstance(typeof(tipo));
                        type = objReturn.GetType().Name;
                        break;
                }

                switch (type.ToLower()) {
                    case "datatable": toDataTable = true; break;
                    case "int32": toIntSql = true; break;
                    case "string": toStringSql = true; break;
                    // A generic list's runtime name, such as List`1, contains "List" and marks a
                    // list target; any other name falls to the default target.
                    default: if (type.Contains("List")) toList = true; break;
                }

                // toDefault is also true for Int32 and String targets, so for those both a custom
                // pair and the int or string pair match below.
                if (!toDataTable && !toList) toDefault = true;

                // Builds an empty List of the element type, which collects the rows in
                // table->list; for tipo = List<Person> the element type is Person.
                if (toList) {
                    txList = objReturn.GetType().GenericTypeArguments[0].Name;
                    Type elementType = objReturn.GetType().GenericTypeArguments[0];
                    retList = (IList)typeof(List<>).MakeGenericType(new Type[] { elementType }).GetConstructor(Type.EmptyTypes).Invoke(null);
                }

                // Each line overwrites the key only when its pair matches, so a later match wins.
                // Example: dat = 5 and tipo = int give isint, toIntSql and toDefault. The custom
                // line first sets "int->custom", and the int line after it replaces that with
                // "int->int".
                string bindingType = "";
                bindingType = (isDataTable && toDataTable) ? "table->table" : bindingType;
                bindingType = (isDataTable && toList) ? "table->list" : bindingType;
                bindingType = (isDataTable && toDefault) ? "table->custom" : bindingType;
                bindingType = (isDataTable && toIntSql) ? "table->int" : bindingType;
                bindingType = (isDataTable && toStringSql) ? "table->string" : bindingType;
                bindingType = (isint && toDataTable) ? "int->table" : bindingType;
                bindingType = (isint && toList) ? "int->list" : bindingType;
                bindingType = (isint && toDefault) ? "int->custom" : bindingType;
                bindingType = (isint && toIntSql) ? "int->int" : bindingType;
                bindingType = (isint && toStringSql) ? "int->string" : bindingType;
                bindingType = (isString && toDataTable) ? "string->table" : bindingType;
                bindingType = (isString && toList) ? "string->list" : bindingType;
                bindingType = (isString && toDefault) ? "string->custom" : bindingType;
                bindingType = (isString && toIntSql) ? "string->int" : bindingType;
                bindingType = (isString && toStringSql) ? "string->string" : bindingType;
                bindingType = (isCustom && toDataTable) ? "custom->table" : bindingType;
                bindingType = (isCustom && toList) ? "custom->list" : bindingType;
                bindingType = (isCustom && toDefault) ? "custom->custom" : bindingType;
                bindingType = (isCustom && toIntSql) ? "custom->int" : bindingType;
                bindingType = (isCustom && toStringSql) ? "custom->string" : bindingType;

                bindingType = bindingType == "" ? "Binding configuration unkwnowed" : bindingType;

                // Disallowed pairs only record a message here, for example "Binding not allowed
                // between String and type List`1 of Person"; the Exception is thrown after the
                // switch.
                switch (bindingType) {
                    case "table->int":
                    case "table->string":
                    case "int->table":
                    case "int->list":
                    case "int->custom":
                    case "string->table":
                    case "string->list":
                    case "string->custom":
                    case "custom->int":
                    case "custom->string":
                    case "Binding configuration unkwnowed":
                        exception = "Binding not allowed between " + this.dat.GetType().Name + " and type " + type + (toList ? (" of " + txList) : "");
                        break;

                    case "table->table": objReturn = this.dat; break;

                    case "int->int":
                    // int.Parse throws FormatException or OverflowException for a string that is
                    // not numeric or is out of the Int32 range.
                    case "string->int": objReturn = int.Parse(this.dat.ToString()); break;

                    case "int->string":
                    case "string->string": objReturn = this.dat.ToString(); break;

                    case "custom->custom":
                        // A payload whose type has the same name is returned as is. Otherwise each
                        // property of the new instance takes the value of the first payload
                        // property with the same name, and properties with no match keep their
                        // constructor values. SetValue throws if a value's type doesn't fit the
                        // target property.
                        if (this.dat.GetType().Name == objReturn.GetType().Name) { objReturn = this.dat; break; }
                        PropertyInfo[] myCustomProps = objReturn.GetType().GetProperties();
                        foreach (PropertyInfo prop_in in myCustomProps)
                        {
                            foreach (PropertyInfo prop_out in this.dat.GetType().GetProperties())
                            {
                                if (prop_in.Name == prop_out.Name)
                                {
                                    prop_in.SetValue(objReturn, prop_out.GetValue(this.dat));
                                    break;
                                }
                            }
                        }
                        break;

                    case "custom->table":
                        // Turns the object into a one-row table with one column per public
                        // property.
                        DataTable dcustom = new DataTable();
                        PropertyInfo[] myprops = this.dat.GetType().GetProperties();
                        for (int i = 0; i < myprops.Length; i++)
                        {
                            PropertyInfo prop = myprops[i];
                            // Nullable property types are unwrapped to their underlying type
                            // because DataColumn does not accept Nullable<T>; a null value is then
                            // stored as DBNull.Value.
                            DataColumn dc = new DataColumn(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                            dcustom.Columns.Add(dc);
                        }

                        DataRow drrcustom = dcustom.NewRow();
                        foreach (PropertyInfo prop in myprops)
                        {
                            Object Value = prop.GetValue(this.dat);
                            string Label = prop.Name;
                            drrcustom[Label] = Value ?? DBNull.Value;
                        }
                        dcustom.Rows.Add(drrcustom);
                        objReturn = dcustom;
                        break;

                    case "custom->list":
                        // A payload already of type tipo is returned as is. Any other object
                        // becomes the single item of a new list, and IList.Add throws if it is not
                        // of the element type.
                        if (this.dat is tipo) { objReturn = this.dat; break; }
                        Type newType = objReturn.GetType().GenericTypeArguments[0];
                        IList return_lista = (IList)typeof(List<>).MakeGenericType(new Type[] { newType }).GetConstructor(Type.EmptyTypes).Invoke(null);
                        return_lista.Add(this.dat);
                        objReturn = return_lista;
                        break;

                    case "table->list":
                        DataTable tableToStrange = (DataTable)this.dat;
                        Type strangeType = objReturn.GetType().GenericTypeArguments[0];
                        // An empty table yields null rather than an empty list.
                        if (tableToStrange.Rows.Count == 0) { return null; }
                        foreach (DataRow drr in tableToStrange.Rows)
                        {
                            // Each row becomes one element, and nonpublic constructors are
                            // allowed. Every public property reads the column with its own name,
                            // so a property with no matching column throws, and DBNull becomes
                            // null.
                            object myStrangeObj = Activator.CreateInstance(strangeType, true);
                            PropertyInfo[] myStrangeProp = myStrangeObj.GetType().GetProperties();
                            for (int i = 0; i < myStrangeProp.Length; i++)
                            {
                                PropertyInfo cell = myStrangeProp[i];
                                myStrangeProp[i].SetValue(myStrangeObj, drr.IsNull(cell.Name) ? null : drr[cell.Name]);
                            }
                            retList.Add(myStrangeObj);
                        }
                        objReturn = retList;
                        break;

                    case "table->custom":
                        DataTable tableToCustom = (DataTable)this.dat;
                        // Only the first row fills the instance created earlier; extra rows are
                        // ignored and an empty table yields null.
                        if (tableToCustom.Rows.Count == 0) { return null; }
                        PropertyInfo[] strangeProps = objReturn.GetType().GetProperties();
                        for (int i = 0; i < strangeProps.Length; i++)
                        {
                            PropertyInfo cell = strangeProps[i];
                            strangeProps[i].SetValue(objReturn, tableToCustom.Rows[0].IsNull(cell.Name) ? null : tableToCustom.Rows[0][cell.Name]);
                        }
                        break;
                }

                // Raised only for the disallowed pairs, after the switch has recorded the message.
                if (!string.IsNullOrEmpty(exception)) throw new Exception(exception);
            }
            return objReturn;
        }

        public string message() {
            return mes;
        }

        public void message(string message) { mes = message; }

        public string error() {
            return err;
        }

        public void error(string error) { err = error; }

        public void Assign(bool success)
        {
            suc = success;
            fai = !success;
        }
        /// <summary>
        /// Unlike the two-argument constructor, this also copies the message into the error text.
        /// </summary>
        public void Assign(bool success, string message)
        {
            suc = success;
            fai = !success;
            mes = message;
            err = message;
        }
        public void Assign(bool success, string message, object data)
        {
            suc = success;
            fai = !success;
            mes = message;
            err = message;
            dat = data;
        }
    }
}
