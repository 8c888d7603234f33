/*
 * Stores, for each powerup type, a list of values indexed by level index, plus a bonus for when
 * the matching special ability is active. Extension methods on the list read these values.
 * GetPowerupValue reports through its bool whether a value was found, so callers can fall back
 * elsewhere, while GetAdditionalPowerupValue falls back to 0. CreateDefault builds five entries
 * with twelve values each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using P31.RestKit;

public class PowerupDurationValue
{
    [JsonSerializable("powerupType")]
    public PowerupType PowerupType
    {
        get;
        set;
    }

    /// <summary>
    /// Index i holds the value for level index i; in CreateDefault, the inline comments give each
    /// default in seconds.
    /// </summary>
    [JsonSerializable("values", JsonOption.Container, typeof(float))]
    public List<float> Values
    {
        get;
        set;
    }

    /// <summary>
    /// CharacterDatabase adds this on top of the level value when the paired ability is active.
    /// </summary>
    [JsonSerializable("abilityAdditionalValue")]
    public float AbilityAdditionalValue
    {
        get;
        set;
    }
}

public static class PowerupDurationValueExtensions
{
    /// <summary>
    /// Returns false, with value 0, when the type has no entry or level is not below Values.Count.
    /// With the default Magnet entry, level 3 gives 6.6 and level 12 gives false.
    /// </summary>
    public static bool GetPowerupValue(this List<PowerupDurationValue> list, PowerupType powerup, int level, out float value)
    {
        PowerupDurationValue ability = GetValue(list, powerup);
        if (ability == null)
        {
            value = 0;
            return false;
        }

        if (level < ability.Values.Count)
        {
            value = ability.Values[level];
            return true;
        }

        value = 0;
        return false;
    }

    /// <summary>
    /// Returns 0 when the type has no entry.
    /// </summary>
    public static float GetAdditionalPowerupValue(this List<PowerupDurationValue> list, PowerupType powerup)
    {
        PowerupDurationValue ability = GetValue(list, powerup);
        return (ability != null) ? ability.AbilityAdditionalValue : 0;
    }

    /// <summary>
    /// Linear scan; if the list repeats a type, the first entry wins.
    /// </summary>
    static PowerupDurationValue GetValue(List<PowerupDurationValue> list, PowerupType powerup)
    {
        for(int i = 0; i < list.Count; i++)
        {
            if (list[i].PowerupType == powerup)
            {
                return list[i];
            }
        }
        return null;
    }

    //Fixed values.
    public static List<PowerupDurationValue> CreateDefault()
    {
        // Builds a new list on each call.
        var returnValue = new List<PowerupDurationValue>();

        // Magnet starts at 4.5 and rises 0.7 per index, reaching 12.2 at index 11.
        returnValue.Add(new PowerupDurationValue{
            PowerupType = PowerupType.Magnet,
            Values = new List<float>() {
            //                                Category Gold sB
                4.5f,           /*     0    4.5s            5*/
                5.2f,           /*     1    5.2s            6*/
                5.9f,           /*     2    5.9s            7*/
                6.6f,           /*     3    6.6s            8*/
                7.3f,           /*     4    7.3s             9*/
                8.0f,           /*     5    8s            10*/
                8.7f,           /*     6    8.7s            11*/
                9.4f,           /*     7    9.4s            12*/
                10.1f,          /*     8    10.1s       13/14*/
                10.8f,          /*     9    10.8s       15/16*/
                11.5f,          /*     10    11.5s       17/18*/
                12.2f,          /*     11     12.2s       19/20*/
            }
        });

        // Cloud starts at 6 and rises 1.2 per index to 19.2.
        returnValue.Add(new PowerupDurationValue{
            PowerupType = PowerupType.Cloud,
            Values = new List<float>() {
            //                                Category Gold sB
                    6.0f,        /*     0        6s              5*/
                    7.2f,        /*     1     7.2s               6*/
                    8.4f,        /*     2     8.4s               7*/
                    9.6f,        /*     3      9.6s              8*/
                    10.8f,       /*     4      10.8s               9*/
                    12f,         /*     5      12s              10*/
                    13.2f,       /*     6      13.2s              11*/
                    14.4f,       /*     7      14.4s               12*/
                    15.6f,       /*     8      15.6s          13/14*/
                    16.8f,       /*     9       16.8s         15/16*/
                    18f,         /*     10       18s           17/18*/
                    19.2f,       /*     11        19.2s        19/20*/
            }
        });

        // Score2x starts at 5.5 and jumps 1.7 to 7.2, then rises 1.2 per index to 19.2, like
        // Cloud.
        returnValue.Add(new PowerupDurationValue{
            PowerupType = PowerupType.Score2x,
            Values = new List<float>() {
                //        length                      Category Gold sB
                5.5f,           /*     0        5.5s               5*/
                7.2f,           /*     1        7.2s               6*/
                8.4f,           /*     2        8.4s               7*/
                9.6f,           /*     3        9.6s               8*/
                10.8f,          /*     4        10.8s               9*/
                12f,            /*     5        12s              10*/
                13.2f,          /*     6        13.2s                 11*/
                14.4f,          /*     7        14.4s                 12*/
                15.6f,          /*     8        15.6s            13/14*/
                16.8f,          /*     9        16.8s            15/16*/
                18f,            /*     10        18s               17/18*/
                19.2f,          /*     11        19.2s             19/20*/
            }
        });

        // Rocket rises 0.4 per index from 2 to 4 at index 5, then by 0.2 or 0.4 per index up to
        // 5.6.
        returnValue.Add(new PowerupDurationValue{
            PowerupType = PowerupType.Rocket,
            Values = new List<float>() {
            //                                 Category Gold sB
                2f,       /*     0                 2s              5*/
                2.4f,     /*     1              2.4s               6*/
                2.8f,     /*     2              2.8s               7*/
                3.2f,     /*     3               3.2s              8*/
                3.6f,    /*     4               3.6s              9*/
                4f,       /*     5                4s              10*/
                4.2f,    /*     6                4.2s          11*/
                4.6f,    /*     7                4.6s              12*/
                5f,      /*     8                 5s            13/14*/
                5.2f,    /*     9                5.2s          15/16*/
                5.4f,    /*     10                  5.4s        17/18*/
                5.6f,    /*     11                  5.6s        19/20*/
            }
        });

        // Shield uses the same twelve values as Cloud.
        returnValue.Add(new PowerupDurationValue{
            PowerupType = PowerupType.Shield,
            Values = new List<float>() {
            //                                 Category Gold sB
                6f,       /*     0                 6s              5*/
                7.2f,     /*     1              7.2s               6*/
                8.4f,     /*     2              8.4s               7*/
                9.6f,     /*     3               9.6s              8*/
                10.8f,    /*     4               10.8s              9*/
                12f,       /*     5                12s             10*/
                13.2f,    /*     6               13.2s          11*/
                14.4f,    /*     7                   14.4s             12*/
                15.6f,      /*     8                 15.6s        13/14*/
                16.8f,    /*     9                 16.8s         15/16*/
                18f,      /*     10                     18s       17/18*/
                19.2f,    /*     11                    19.2s       19/20    */
            }
        });

        // No default entry sets AbilityAdditionalValue, so it stays 0 for all of them.
        return returnValue;
    }
}
