/*
 * Script function that is true only when the proposal manager reports the text of every argument
 * as a finished episode.
 */
using System;


namespace Elnozo.Library.Script.Functions {
    public class EpisodeDone : IFunction
    {
        public EpisodeDone()
        {
        }

        public string Name
        {
            get
            {
                return "EpisodeDone";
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

			bool res = true;
			
				// Every argument is checked with no early exit, and with no arguments the result
				// stays true.
				for( int i=0; i< paras.Length; ++i)
				{
					if( ! gc.proposalManager.EpisodeDone(paras[i].ToString()))
					{
						res = false;
					}
				}
					
            return res;
 
		}
        
  }
}
