/*
 * Reads power-grading rules from mesModel: a group header plus its power bands and its current
 * bands, all keyed by the same power_grade_group_id. Each method opens its own context and
 * materializes its result before the context is disposed.
 */
using Warehouse.Models.mesModel;
using Warehouse.Models.DTO;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Warehouse.DAL.Config.PowerRule
{
    public class PowerRuleMSDal
    {
        /// <summary>
        /// 根据分档规则组ID查询分档规则(功率)
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public List<PowerRangeDto> QueryPowerRange(Int16 Id)
        {
            using (var context = new mesModel())
            {
                // Each config_power row of the group becomes one band with its grade and lower and
                // upper power bounds; an id with no rows gives an empty list.
                return context.config_power.Where(a => a.power_grade_group_id == Id).Select(a => new PowerRangeDto
                {
                    powergrade= a.power_grade,
                    lower = a.lower_power,
                    upper = a.upper_power
                }).ToList();
            }
        }

        /// <summary>
        /// 根据分档规则组ID查询分档规则(电流)
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public List<CurrentRangeDto> QueryCurrentRange(Int16 Id)
        {
            using (var context = new mesModel())
            {
                // Current bands carry both their own current grade and the power grade they belong
                // to, so they can be matched to the bands from QueryPowerRange.
                return context.config_power_current.Where(a => a.power_grade_group_id==Id).Select(a=>new CurrentRangeDto
                {
                    currentgrade = a.current_grade,
                    powergrade = a.power_grade,
                    lower =a.lower_current,
                    upper = a.upper_current
                }).ToList();
            }
        }

        /// <summary>
        /// 查询分档规则
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public config_power_group QueryPowerRule(Int16 Id)
        {
            using (var context = new mesModel())
            {
                // Find returns null when no group has this id.
                return context.config_power_group.Find(Id);
            }
        }
    }
}
