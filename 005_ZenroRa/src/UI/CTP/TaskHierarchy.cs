/*
 * Holds a checklist of tasks built from an embedded JSON string and reports how much of it is
 * done. Init deserializes that string into m_listTasks, and GetPercentageComplete reads the list,
 * so Init has to run first. GetPercentageComplete walks the tree twice through the recursive
 * CountTasks helper, once for all leaf tasks and once for completed ones, and turns the two counts
 * into a whole-number percentage. Group entries only hold other tasks and never count toward
 * either total.
 */
namespace ZenroRa.UI.CTP
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TaskHierarchy
    {
        /// <summary>
        /// One node of the tree, filled by Json.NET from the JSON objects, whose keys match the
        /// field names.
        /// </summary>
        public class Task
        {
            public string name;
            /// <summary>
            /// Only "group" has a meaning here: it marks a container whose children are walked. Any
            /// other value, such as the report or view kinds in the JSON, makes the node a leaf
            /// that counts toward progress.
            /// </summary>
            public string type;
            /// <summary>
            /// Ids repeat across groups in the embedded data, and group ids are empty, so an id
            /// does not pick out a single node and every copy is counted on its own.
            /// </summary>
            public string id;
            /// <summary>
            /// None of the embedded JSON objects has this key, so after Init every task keeps the
            /// default of false until something sets it.
            /// </summary>
            public bool completed;

            /// <summary>
            /// Every node in the embedded data has a children array, and for leaves it is empty.
            /// CountTasks only reads this list on groups.
            /// </summary>
            public List<Task> children;

            internal bool IsGroup()
            {
                return type == "group";
            }
        }

        // Given a list of child tasks, count the tasks (including nested ones) that match the predicate
        private int CountTasks(List<Task> listTasks, Func<Task, bool> predicate)
        {
            // Counts the matches at this level first, then adds the counts from inside each group.
            // A group itself is counted only if the predicate accepts it, and both predicates in
            // GetPercentageComplete reject groups.
            int nCount = listTasks.Count(predicate);

            foreach (Task oTask in listTasks)
            {
                if (oTask.IsGroup())
                {
                    // Recursion goes one level down for each nested group. With the embedded data
                    // the top level adds 0 and each of the five groups adds its four leaves, which
                    // gives 20.
                    nCount += CountTasks(oTask.children, predicate);
                }
            }
            return nCount;
        }


        /// <summary>
        /// Built from m_sTasks by Init. Other code can also read it or replace it, because the
        /// field is public.
        /// </summary>
        public List<Task> m_listTasks;

        public TaskHierarchy()
        {
        }

        public void Init()
        {
            // Because of this guard, a list assigned before Init, or built by an earlier call, is
            // kept rather than parsed again.
            if (m_listTasks.IsNull())
                m_listTasks = JsonConvert.DeserializeObject<List<Task>>(m_sTasks);
        }

        public int GetPercentageComplete()
        {
            // Total of all leaf tasks at any depth. With the embedded data this is 5 groups of 4
            // tasks, so 20.
            int nTotal = CountTasks(m_listTasks, (oTask) => { return !oTask.IsGroup(); });
            int nTotalComplete = CountTasks(m_listTasks, (oTask) => { return !oTask.IsGroup() && oTask.completed; });
            // Multiplying before dividing keeps the integer result accurate, but it is truncated
            // rather than rounded. For example, 7 of 20 gives 700 / 20 = 35, and 1 of 3 gives 100
            // / 3 = 33. With the embedded data straight after Init, the result is 0.
            return 100 * nTotalComplete / nTotal;
        }

        /// <summary>
        /// The static field is initialized before any instance exists, so Init can always read it.
        /// Inside this verbatim string, doubled quotes stand for the JSON quote characters. The
        /// data has five groups, and each group holds the same four leaf tasks.
        /// </summary>
        static string m_sTasks = @"
            [
              {
                ""name"": ""Record daily operational financial transactions"",
                ""type"": ""group"",
                ""id"": """",
                ""children"": 
                [
                      {
                        ""name"": ""Finance Cogs Input"",
                        ""type"": ""RunAdhocView"",
                        ""id"": ""b6b9727d-3917-4549-9cb4-2566dc2277d8"",
                        ""children"": []
                      },

                      {
                        ""name"": ""Depletion Planning"",
                        ""type"": ""RunFormattedReport"",
                        ""id"": ""2e84d3e6-cfbe-4760-b6c7-d010d1c60418"",
                        ""children"": []
                      },

                      {
                        ""name"": ""Month End Flash"",
                        ""type"": ""RunFormattedReport"",
                        ""id"": ""5550511f-da3c-4d26-8771-509af8e92c75"",
                        ""children"": []
                      },

                      {
                        ""name"": ""Open Model"",
                        ""type"": ""DesignModelSetup"",
                        ""id"": ""aaaaaa"",
                        ""children"": []
                      },
                ]
              },

              {
                ""name"": ""Record monthly journal entries"",
                ""type"": ""group"",
                ""id"": """",
                ""children"": 
                [
                      {
                        ""name"": ""Finance Cogs Input"",
                        ""type"": ""RunAdhocView"",
                        ""id"": ""b6b9727d-3917-4549-9cb4-2566dc2277d8"",
                        ""children"": []
                      },

                      {
                        ""name"": ""Depletion Planning"",
                        ""type"": ""RunFormattedReport"",
                        ""id"": ""2e84d3e6-cfbe-4760-b6c7-d010d1c60418"",
                        ""children"": []
                      },

                      {
                        ""name"": ""Month End Flash"",
                        ""type"": ""RunFormattedReport"",
                        ""id"": ""5550511f-da3c-4d26-8771-509af8e92c75"",
                        ""children"": []
                      },

                      {
                        ""name"": ""Open Model"",
                        ""type"": ""DesignModelSetup"",
                        ""id"": ""aaaaaa"",
                        ""children"": []
                      },
                ]
              },
              
              {
                ""name"": ""Reconciliation of Balance Sheet Accounts"",
                ""type"": ""group"",
                ""id"": """",
                ""children"": 
                [
                      {
                        ""name"": ""Finance Cogs Input"",
                        ""type"": ""RunAdhocView"",
                        ""id"": ""b6b9727d-3917-4549-9cb4-2566dc2277d8"",
                        ""children"": []
                      },

                      {
                        ""name"": ""Depletion Planning"",
                        ""type"": ""RunFormattedReport"",
                        ""id"": ""2e84d3e6-cfbe-4760-b6c7-d010d1c60418"",
                        ""children"": []
                      },

                      {
                        ""name"": ""Month End Flash"",
                        ""type"": ""RunFormattedReport"",
                        ""id"": ""5550511f-da3c-4d26-8771-509af8e92c75"",
                        ""children"": []
                      },

                      {
                        ""name"": ""Open Model"",
                        ""type"": ""DesignModelSetup"",
                        ""id"": ""aaaaaa"",
                        ""children"": []
                      },
                ]
              },

              {
                ""name"": ""Review of Revenue & Expense Accounts"",
                ""type"": ""group"",
                ""id"": """",
                ""children"": 
                [
                      {
                        ""name"": ""Finance Cogs Input"",
                        ""type"": ""RunAdhocView"",
                        ""id"": ""b6b9727d-3917-4549-9cb4-2566dc2277d8"",
                        ""children"": []
                      },

                      {
                        ""name"": ""Depletion Planning"",
                        ""type"": ""RunFormattedReport"",
                        ""id"": ""2e84d3e6-cfbe-4760-b6c7-d010d1c60418"",
                        ""children"": []
                      },

                      {
                        ""name"": ""Month End Flash"",
                        ""type"": ""RunFormattedReport"",
                        ""id"": ""5550511f-da3c-4d26-8771-509af8e92c75"",
                        ""children"": []
                      },

                      {
                        ""name"": ""Open Model"",
                        ""type"": ""DesignModelSetup"",
                        ""id"": ""aaaaaa"",
                        ""children"": []
                      },
                ]
              },
 
              {
                ""name"": ""Prepare Financial Statements"",
                ""type"": ""group"",
                ""id"": """",
                ""children"": 
                [
                      {
                        ""name"": ""Finance Cogs Input"",
                        ""type"": ""RunAdhocView"",
                        ""id"": ""b6b9727d-3917-4549-9cb4-2566dc2277d8"",
                        ""children"": []
                      },

                      {
                        ""name"": ""Depletion Planning"",
                        ""type"": ""RunFormattedReport"",
                        ""id"": ""2e84d3e6-cfbe-4760-b6c7-d010d1c60418"",
                        ""children"": []
                      },

                      {
                        ""name"": ""Month End Flash"",
                        ""type"": ""RunFormattedReport"",
                        ""id"": ""5550511f-da3c-4d26-8771-509af8e92c75"",
                        ""children"": []
                      },

                      {
                        ""name"": ""Open Model"",
                        ""type"": ""DesignModelSetup"",
                        ""id"": ""aaaaaa"",
                        ""children"": []
                      },
                ]
              },
           ]
        ";

    }
}
