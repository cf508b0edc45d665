/*
 * Script function that gives the text of its first argument to the proposal manager's
 * OnChangeEpisode and returns true. Further arguments are ignored, and an empty argument list
 * throws IndexOutOfRangeException.
 */
using System;


namespace Elnozo.Library.Script.Functions {
    public class ChangeEpisode : IFunction
    {
        public ChangeEpisode()
        {
        }

        public string Name
        {
            get
            {
                return "ChangeEpisode";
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
         
            GameCore gc = GameCore.Instance;
            gc.proposalManager.OnChangeEpisode(paras[0].ToString());
            return true;
        }
  }
}
