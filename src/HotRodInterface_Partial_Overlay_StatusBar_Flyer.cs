using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using pumpkin.geom;

using Uniject.Impl;

using UnityEngine;

using DALTETEC.UI;
using DALTETEC.Core;
using DALTETEC.DataBinding;
using DALTETEC.Norronor;


public partial class HotRodInterface
{
	
	
}
