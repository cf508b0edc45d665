using pumpkin.display;
using pumpkin.events;
using pumpkin.text;


using UnityEngine;

using DALTETEC.UI;
using DALTETEC.Core;
using DALTETEC.Norronor;


public partial class HotRodInterface
{
	
	
}
