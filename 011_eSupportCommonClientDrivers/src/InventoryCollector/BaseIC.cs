/*
 * Finds the product-catalog entry for the running machine. GetProduct loads the Products XML
 * catalog and selects /Catalog/Product nodes with XPath. It searches by BIOS system ID when one is
 * known; otherwise it uses a GetSearchCondition predicate that requires every word of the WMI
 * model name from GetProductCode. If that selects nothing, a second query joins the keywords with
 * "or". When several nodes remain, SearchProductCode scores them through ProductNodeRank and keeps
 * one clear winner, whose attributes are returned as a string dictionary, or null when none is
 * chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using eSupport.Common.Client.Core;
using eSupport.Common.Client.Drivers.Exceptions;
using System.Management;

namespace eSupport.Common.Client.Drivers.InventoryCollector
{
    public class BaseIC
    {
        public static string BaseURL
        {
            get { return DorreRaConfig.Url; }
        }

        public static string GetSearchCondition(string matchPattern, string pBiosId, string command = "and")
        {
            StringBuilder strCond = new StringBuilder();
            string modelName = matchPattern.Split(' ')[0];
            string torritix2in1Name = "2 in 1";


            // if its PS model use BiosId and first keyword of machine name like "Latitude"
            // bypass "and" search if BiosId param sent
            // sent command = "or" for next selectnodes
            if (!string.IsNullOrWhiteSpace(pBiosId))
            {
                // The system-ID clause is always joined with "and", so the command only decides
                // how the keywords in the final group combine.
                strCond.Append(string.Format("contains(@BiosSysID,'{0}') {1} ", pBiosId, "and"));
            }

            if (!string.IsNullOrWhiteSpace(modelName))
            {
                // Replace removes every occurrence of the first word, not only the leading one,
                // before the rest is split into keywords.
                matchPattern = matchPattern.Replace(modelName, "").Trim();
                strCond.Append(string.Format("contains(@Name,'{0}') {1} ", modelName, "and"));
            }
            //Torritix_2_in_1 match
            List<string> keyWords = new List<string>();
            // "2 in 1" is taken out as one keyword because splitting on spaces would otherwise
            // turn it into three separate words.
            if (matchPattern.Contains(torritix2in1Name))
            {
                matchPattern = matchPattern.Replace(torritix2in1Name, "").Trim();
                keyWords.Add(string.Format("contains(@Name,'{0}')", torritix2in1Name));
            }

            foreach (string keyWord in matchPattern.Split(' '))
            {
                keyWords.Add(string.Format("contains(@Name,'{0}')", keyWord));
            }

            strCond.Append(string.Format("({0})", string.Join(string.Format(" {0} ", command), keyWords)));

            return string.Format("[{0}]", strCond.ToString());
        }

        /// <summary>
        /// Scores each node by how many keywords its Name contains and returns the best one. It
        /// returns a ProductNodeRank with rank 0 and a null node when there is no clear winner or
        /// when any error occurs, such as a node without a Name attribute.
        /// </summary>
        private static ProductNodeRank SearchProductCode(XmlNodeList nodeList, string matchPattern)
        {
            ProductNodeRank oChoosenNode = new ProductNodeRank(0,null);
            try
            {
                List<ProductNodeRank> oProductNodes = new List<ProductNodeRank>();
                string[] keyWords = new string[] { };
                string torritix2in1Name = "2 in 1";
                // "and" condition might lead to lessnode match
                // reomove torritix2in1name,split the search pattern and add it explicitly
                if (matchPattern.Contains(torritix2in1Name))
                {
                    // Example: "Alpha 7400 2 in 1" becomes "Alpha 7400 " and splits into "Alpha",
                    // "7400" and an empty last entry, which is then overwritten with "2 in 1" so
                    // the phrase counts as one keyword.
                    matchPattern = matchPattern.Replace(torritix2in1Name, "");
                    keyWords = matchPattern.Split(' ');
                    keyWords[keyWords.Length - 1] = torritix2in1Name;
                }
                else
                    keyWords = matchPattern.Split(' ');
                
                foreach (XmlNode node in nodeList)
                {
                    int rank = 0;
                    string pName = node.Attributes["Name"].Value;
                    //precise match of name and xml then return
                    if (pName.Equals(matchPattern))
                    {
                        // A Name equal to the pattern, as left after any "2 in 1" removal above,
                        // wins at once; callers read only ProductNode, so the rank of 0 here is
                        // never compared.
                        return new ProductNodeRank(rank, node);
                    }
                    foreach (string keyWord in keyWords)
                    {
                        if (pName.Contains(keyWord)) //if contains increment the rank
                            rank++;
                    }
                    Console.WriteLine(string.Format("rank:{0},pName:{1}", rank, pName));

                    oProductNodes.Add(new ProductNodeRank(rank, node));
                }

                // CompareTo orders by Rank ascending, so the highest rank ends up last; a tie at
                // the top gives a null result anyway, so the order among equal ranks does not
                // matter.
                oProductNodes.Sort();
                //last element of sorted list has highest rank
                ProductNodeRank lastNode = oProductNodes[oProductNodes.Count - 1];
                //this field checks if more than one matching case has same rank return null in this case
                int sameRank = oProductNodes.FindAll(x => x.Rank.Equals(lastNode.Rank)).Count;

                // A winner needs at least two matching keywords and a rank no other node shares.
                // Ranks 3, 2, 1 return the rank-3 node, while 3, 3, 1 or a lone top rank of 1
                // return the empty result.
                if (lastNode.Rank >= 2 && (sameRank.Equals(1)))
                {
                    return lastNode;
                }
            }
            catch (Exception e) { Console.WriteLine(e.Message); ErrorLog.WriteLog(e); }
            //if no appropriate matching found return empty node
            return oChoosenNode;
        }

        /// <summary>
        /// Returns BiosID, ScanEnabled and DriverLogicVersion when the chosen node has those
        /// attributes, plus SystemID only when no system ID was passed in. Returns null when no
        /// node is selected or SearchProductCode finds no clear winner; exceptions are rethrown to
        /// the caller.
        /// </summary>
        protected static Dictionary<string, string> GetProduct(string pBiosSysID,bool isTriggeredBySA = false)
        {
            try
            {
                Dictionary<string, string> productInfo = new Dictionary<string, string>();
                XmlDocument productCatalog = DownloadHelper.GetXmlDocument(new DownloadXMLParam("Products",isTriggeredBySA), false);

                string prodCode = GetProductCode();
                // Drops a single leading zero before the ID is used in the queries: "08A2" becomes
                // "8A2", and "008A2" becomes "08A2".
                pBiosSysID = (!string.IsNullOrWhiteSpace(pBiosSysID) && (pBiosSysID.StartsWith("0"))) ? pBiosSysID.Substring(1) : pBiosSysID;

                //And CondSearch
                XmlNodeList nodes = (!string.IsNullOrWhiteSpace(pBiosSysID)) ?
                    productCatalog.SelectNodes(string.Format("/Catalog/Product[contains(@BiosSysID,'{0}')]", pBiosSysID)) :
                    productCatalog.SelectNodes(string.Format("/Catalog/Product{0}", GetSearchCondition(prodCode, pBiosSysID, "and")));
                
                // Or CondSearch
                if (nodes != null && nodes.Count == 0)
                    nodes = productCatalog.SelectNodes(string.Format("/Catalog/Product{0}", GetSearchCondition(prodCode, pBiosSysID, "or")));
                
                if (nodes != null && nodes.Count > 0)
                {
                    // A single selected node is taken as it is, without the two-keyword rule that
                    // SearchProductCode applies.
                    XmlNode matchedNode = nodes.Count > 1 ? SearchProductCode(nodes, prodCode).ProductNode : nodes[0];
                    if (matchedNode != null)
                    {
                        if (matchedNode.Attributes["ID"] != null)
                            productInfo.Add("BiosID", matchedNode.Attributes["ID"].Value);
                        if (matchedNode.Attributes["ScanEnabled"] != null)
                            productInfo.Add("ScanEnabled", matchedNode.Attributes["ScanEnabled"].Value);
                        if (matchedNode.Attributes["DriverLogicVersion"] != null)
                            productInfo.Add("DriverLogicVersion", matchedNode.Attributes["DriverLogicVersion"].Value);

                        // When the lookup ran on the model name alone, the catalog's BiosSysID is
                        // passed back so the caller learns a system ID.
                        if (string.IsNullOrWhiteSpace(pBiosSysID)
                            && matchedNode.Attributes["BiosSysID"] != null)
                            productInfo.Add("SystemID", matchedNode.Attributes["BiosSysID"].Value);

                        return productInfo;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }           
        }

        /// <summary>
        /// Reads the model name from WMI. A leading "Torritix" prefix is stripped and the first
        /// letter is capitalised. If several objects are returned, the last one wins; no object
        /// gives an empty string.
        /// </summary>
        private static string GetProductCode()
        {
            string name = string.Empty;
            try
            {
                CustomManagementObjectSearcher searcher = null;
                searcher = new CustomManagementObjectSearcher(@"\root\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct ");
                if (searcher != null)
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        name = (mo["Name"] != null) ? (string)mo["Name"] : string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            if (!string.IsNullOrWhiteSpace(name))
            {
                // Example: the WMI name "torritix alpha 7400" passes the case-insensitive prefix
                // test, and the lowercase Replace leaves " alpha 7400". Trim and the
                // capitalisation below then give "Alpha 7400".
                name = (name.ToLower().StartsWith("torritix")) ?
                        name.Replace("Torritix ", "").Replace("torritix", "").Trim() :
                        name.Trim();
                name = char.ToUpperInvariant(name[0]) + name.Substring(1);
            }

            return name;
        }
    }

    /// <summary>
    /// Pairs a catalog node with its keyword score. Comparison looks at the score alone, which lets
    /// SearchProductCode sort the list and take the last entry.
    /// </summary>
    public class ProductNodeRank : IComparable<ProductNodeRank>
    {
        public ProductNodeRank(int rank, XmlNode pnode)
        {
            this.ProductNode = pnode;
            this.Rank = rank;
        }
        public int Rank { get; set; }
        public XmlNode ProductNode { get; set; }

        public int CompareTo(ProductNodeRank obj)
        {
            return this.Rank.CompareTo(obj.Rank);
        }
    }
}
