/*
 * Evaluates a rule tree from a symbol XML document against a worksheet XML, then writes the order
 * items it selects into the worksheet. CollectItems stores the worksheet in a field, clears or
 * creates MUNKALAP/MEGRENDELES, and calls Evaulator on the rule root. Evaulator gathers item
 * elements and, for each condition, combines ExpressionEvaulator results, then recurses into the
 * matching true or false branch. Problems are not thrown; they are collected as messages in
 * Errors, so one run reports each error it reaches and still writes the items it found. Errors,
 * ResultItems and the worksheet are held in fields that each CollectItems call replaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EldaTo.Xml;
using System.Windows;
using System.Xml;

namespace VelteRa3.Utility
{
    public class SymbolReader
    {
        /// <summary>
        /// A condition's expressionRelation attribute is compared against these lowercase names, so
        /// only exactly "and" or "or" is recognised.
        /// </summary>
        private enum ConditionOperator
        {
            none,
            or,
            and
        }

        private enum ExpressionType
        {
            exNode,
            exNumeric,
            exString,
            exDatetime
        }

        private enum ExpressionOperator
        {
            exist,
            equal,
            lessThan,
            greatherThan,
            lessOrEqualThan,
            greatherOrEqualThan,
            startsWith,
            endsWith,
            contains
        }

        /// <summary>
        /// The worksheet under test. ExpressionEvaulator resolves every left-side path against it,
        /// so CollectItems sets it before evaluation starts.
        /// </summary>
        XmlExtendedDocument MunkalapXml;
        List<string> Errors;
        /// <summary>
        /// Holds the item elements chosen by the rules, in the order reached: a node's own items
        /// come before those of the branches its conditions pick.
        /// </summary>
        public List<XmlExtendedElement> ResultItems;

        public string[] CollectItems(XmlExtendedDocument MunkalapXml, XmlExtendedDocument SymbolXml)
        {
            Errors = new List<string>();
            ResultItems = new List<XmlExtendedElement>();

            this.MunkalapXml = MunkalapXml;
            var MunkalapMegrendelesXml = (MunkalapXml.SelectSingleNode("MUNKALAP/MEGRENDELES") as XmlExtendedElement);
            // An existing order section is emptied with RemoveAll, so items from an earlier run do
            // not accumulate. A missing section is created.
            if (MunkalapMegrendelesXml == null)
            {
                MunkalapMegrendelesXml = MunkalapXml.AddNodeWithPath("MUNKALAP/MEGRENDELES") as XmlExtendedElement;
            }
            else
            {
                MunkalapMegrendelesXml.RemoveAll();
            }
            Evaulator(SymbolXml.DocumentElement as XmlExtendedElement);

            foreach (var item in ResultItems)
            {
                // TETEL[new()] appends a fresh TETEL element, and the two TETEL[last()] paths that
                // follow address that same element. Each item therefore becomes one TETEL holding
                // a part number, quantity and comment.
                MunkalapMegrendelesXml.AddNodeWithPath("TETEL[new()]/@CIKKSZAM", item.GetAttributeValue("@partNo"));
                MunkalapMegrendelesXml.AddNodeWithPath("TETEL[last()]/@MENNYISEG", item.GetAttributeValue("@quantity"));
                MunkalapMegrendelesXml.AddNodeWithPath("TETEL[last()]/@MEGJEGYZES", item.GetAttributeValue("@comment"));
            }

            // Errors do not stop the run. The caller gets an empty array when no message was
            // recorded.
            return Errors.ToArray();
        }

        /// <summary>
        /// Walks one rule node recursively. Its direct item children are accepted unconditionally;
        /// then each condition child picks a branch, and that branch is walked the same way.
        /// </summary>
        private void Evaulator(XmlExtendedElement EvaNode)
        {
            foreach (XmlExtendedElement itemNode in EvaNode.SelectNodes("item"))
            {
                ResultItems.Add(itemNode);
            }

            foreach (XmlExtendedElement conditionNode in EvaNode.SelectNodes("condition"))
            {
                // A missing or unrecognised expressionRelation leaves none, which is accepted only
                // when exactly one expression is present.
                ConditionOperator conditionOperator = ConditionOperator.none;
                if (conditionNode.GetAttributeValue("@expressionRelation") == ConditionOperator.and.ToString())
                    conditionOperator = ConditionOperator.and;
                if (conditionNode.GetAttributeValue("@expressionRelation") == ConditionOperator.or.ToString())
                    conditionOperator = ConditionOperator.or;

                var expressions = conditionNode.SelectNodes("expression");

                if (expressions.Count < 1)
                    Errors.Add("'expression' element hiányzik! Hiba helye:" + conditionNode.XPath(true));
                else if (expressions.Count > 1 && conditionOperator == ConditionOperator.none)
                    Errors.Add("'expressionRelation' attributum megadása kötelező, ha egynél több 'expression' element van megadva! Hiba helye: " + conditionNode.XPath(true));
                else
                {
                    // AND starts from true and OR from false, so with none and a single expression
                    // the result equals that expression. The && and || operators short-circuit:
                    // once the outcome is settled, later expressions are skipped and their errors
                    // go unreported. For example, with and over a false expression followed by a
                    // faulty one, the result is false and the faulty one is never checked.
                    bool evaulated;
                    if (conditionOperator == ConditionOperator.and)
                        evaulated = true;
                    else
                        evaulated = false;

                    foreach (XmlExtendedElement expression in expressions)
                    {
                        if (conditionOperator == ConditionOperator.and)
                            evaulated = evaulated && ExpressionEvaulator(expression);
                        else
                            evaulated = evaulated || ExpressionEvaulator(expression);

                    }

                    // The branch is the child element named after the lowercased result, "true" or
                    // "false". If that child is missing it is reported, even when the other branch
                    // exists.
                    var resultNode = conditionNode.SelectSingleNode(evaulated.ToString().ToLower()) as XmlExtendedElement;
                    if (resultNode == null)
                        Errors.Add(string.Format("'{0}' element hiányzik! Hiba helye: {1}",evaulated.ToString().ToLower(),conditionNode.XPath(true)));
                    else
                        Evaulator(resultNode);
                }
            }
        }


        /// <summary>
        /// Evaluates one expression against the worksheet. Every failure records a message with the
        /// expression's location and returns false, so a broken expression counts as not met.
        /// </summary>
        private bool ExpressionEvaulator(XmlExtendedElement expression)
        {
            string valueType = expression.GetAttributeValue("@valueType");
            string leftSideValuePath = expression.GetAttributeValue("@leftSideValuePath");
            string operation = expression.GetAttributeValue("@operator");
            string rightSideValue = expression.GetAttributeValue("@rightSideValue");

            switch (valueType)
            {
                case "node":
                    switch (operation)
                    {
                        case "exist":
                            // True when leftSideValuePath selects any node in the worksheet. exist
                            // is the only operator accepted for this value type.
                            XmlNode node = MunkalapXml.SelectSingleNode(leftSideValuePath);
                            return node != null;

                        default:
                            Errors.Add("Hibás operátor a következő kifejezésben: " + expression.OuterXml + " Hiba helye:" + expression.XPath(true));
                            return false;
                    }

                case "numeric":
                    // An empty rightSideValue is rejected before the operator is even looked at;
                    // the datetime and string branches do the same.
                    if (rightSideValue == "")
                    {
                        Errors.Add("A numeric típusú kifejezésben a 'rightSideValue' attribútum megadása kötelező! Hiba helye: " + expression.XPath(true));
                        return false;
                    }

                    string symbol = "";
                    switch (operation)
                    {
                        case "equal":
                            symbol = "=";
                            break;
                        case "lessThan":
                            symbol = "<";
                            break;
                        case "greaterThan":
                            symbol = ">";
                            break;
                        case "lessOrEqualThan":
                            symbol = "<=";
                            break;
                        case "greaterOrEqualThan":
                            symbol = ">=";
                            break;

                        default:
                            Errors.Add("Hibás operátor a következő kifejezésben: " + expression.OuterXml + " Hiba helye:" + expression.XPath(true));
                            return false;
                    }
                    
                    XmlNode resultNode = null;
                    try
                    {
                        // The comparison is handed to XPath. leftSideValuePath is spliced in after
                        // a slash, so it is read from the document root, and rightSideValue is
                        // inserted as written. For example, path MUNKALAP/@X with lessThan and 5
                        // gives MUNKALAP[/MUNKALAP/@X < 5]. That selects the root only when the
                        // comparison holds, so a found node means true.
                        resultNode = MunkalapXml.SelectSingleNode(string.Format("MUNKALAP[/{0} {1} {2}]", leftSideValuePath, symbol, rightSideValue));
                    }
                    catch 
                    {
                        // An XPath that cannot be evaluated, whether from a bad path or a bad
                        // value, lands here and is reported instead of thrown.
                        Errors.Add("Hiba a következő kifejezés kiértékelése közben: " + expression.OuterXml + " Hiba helye:" + expression.XPath(true));
                        return false;
                    }

                    return resultNode != null;

                case "datetime":
                    if (rightSideValue == "")
                    {
                        Errors.Add("A datetime típusú kifejezésben a 'rightSideValue' attribútum megadása kötelező! Hiba helye: " + expression.XPath(true));
                        return false;
                    }

                    DateTime leftSideValueDatetime;
                    DateTime rightSideValueDatetime;
                    try
                    {
                        // If the path selects nothing or selects something other than an
                        // attribute, the cast yields null. Reading Value then throws and lands in
                        // the catch, just like an unparsable date.
                        var leftSideAttribute = MunkalapXml.SelectSingleNode(leftSideValuePath) as XmlExtendedAttribute;
                        // Both Parse here and TryParse below use the current culture, so each side
                        // is read in that culture's date format.
                        leftSideValueDatetime = DateTime.Parse(leftSideAttribute.Value);
                    }
                    catch
                    {
                        Errors.Add("A 'leftSideValuePath' nem egy valós dátum-idő értékre mutat! Hiba helye:" + expression.XPath(true));
                        return false;
                    }

                    if (!DateTime.TryParse(rightSideValue, out rightSideValueDatetime))
                    {
                        Errors.Add("A 'rightSideValue' nem egy valós dátum-idő érték! Hiba helye:" + expression.XPath(true));
                        return false;
                    }

                    switch (operation)
                    {
                        case "equal":
                            return leftSideValueDatetime == rightSideValueDatetime;
                        case "lessThan":
                            return leftSideValueDatetime < rightSideValueDatetime;
                        case "greaterThan":
                            return leftSideValueDatetime > rightSideValueDatetime;
                        case "lessOrEqualThan":
                            return leftSideValueDatetime <= rightSideValueDatetime;
                        case "greaterOrEqualThan":
                            return leftSideValueDatetime >= rightSideValueDatetime;

                        default:
                            Errors.Add("Hibás operátor a következő kifejezésben: " + expression.OuterXml + " Hiba helye:" + expression.XPath(true));
                            return false;
                    }

                case "string":
                    if (rightSideValue == "")
                    {
                        Errors.Add("A string típusú kifejezésben a 'rightSideValue' attribútum megadása kötelező! Hiba helye: " + expression.XPath(true));
                        return false;
                    }

                    // Both sides are lowercased, which makes all four string operators
                    // case-insensitive. For example, an attribute value of "ABC-12" with
                    // startsWith and "abc" gives true.
                    string attrValue = MunkalapXml.GetAttributeValue(leftSideValuePath).ToLower();
                    rightSideValue = rightSideValue.ToLower();

                    switch (operation)
                    {
                        case "equal":
                            return attrValue == rightSideValue;
                        case "startsWith":
                            return attrValue.StartsWith(rightSideValue);
                        case "endsWith":
                            return attrValue.EndsWith(rightSideValue);
                        case "contains":
                            return attrValue.Contains(rightSideValue);

                        default:
                            Errors.Add("Hibás operátor a következő kifejezésben: " + expression.OuterXml + " Hiba helye:" + expression.XPath(true));
                            return false;
                    }

                default:
                    Errors.Add("Ismeretlen 'valueType' érték a következő kifejezésben: " + expression.OuterXml + " Hiba helye:" + expression.XPath(true));
                    return false;
            }
        }
    }
}
