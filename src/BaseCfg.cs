/*
 * Empty base class that limits CfgManager's generic Read and Get to config row types.
 */
using Newtonsoft.Json;

public class BaseCfg
{
    
}
