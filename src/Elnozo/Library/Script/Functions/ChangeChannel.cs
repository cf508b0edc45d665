/*
 * Script function that passes the text of its first argument, plus the texts of all later
 * arguments as a list, to the proposal manager's ChangeChannel. It then returns true.
 */
using System;
using System.Collections.Generic;


namespace Elnozo.Library.Script.Functions {
    public class ChangeChannel : IFunction
    {
        public ChangeChannel()
        {
        }

        public string Name
        {
            get
            {
                return "ChangeChannel";
            }
        }

        public Type ReturnType
        {
            get
            {
                return typeof(bool);
            }
        }

        public object Execute(params object[] paras)
        {
            List<string> ls = new List<string>();

            for (int i = 1; i < paras.Length; ++i)
            {
                ls.Add(paras[i].ToString());

            }
            GameCore gc = GameCore.Instance;
            // ("x","a","b") calls ChangeChannel("x", ["a","b"]). With no arguments the loop is
            // skipped and paras[0] throws IndexOutOfRangeException.
            gc.proposalManager.ChangeChannel(paras[0].ToString(),ls);
            
            return true;
        }
  }
}
