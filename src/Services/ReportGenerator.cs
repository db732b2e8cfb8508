/*
 * Builds a simulation evaluation report from a scenario configuration, the list of simulation
 * events and spec lookup tables. The result is a ReportData of titled sections holding key-value,
 * table and text blocks. Generate counts events by type and derives the intercept outcome through
 * DetermineInterceptResult. It fills sections one to four in a single object initializer, then
 * appends sections five to seven one at a time, so section order follows the order of these steps.
 * A map from launch-source ids to deployment-table row numbers is built first and shared by the
 * deployment table and the event timeline, while static Translate helpers turn enum values into
 * display labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CounterDrone.Core.Models;
using CounterDrone.Core.Reporting;
using CounterDrone.Core.Simulation;

namespace CounterDrone.Core.Services
{
    /// <summary>
    /// Holds no state; each call to Generate builds a new report from its arguments alone.
    /// </summary>
    public class ReportGenerator
    {
        /// <summary>
        /// Reads the drones, cloud, scene, units and control zones of the config together with the
        /// event list; simulationDuration is used only as display text. Specs are looked up by the
        /// id stored on each unit or drone entry, and a missing spec never stops the report:
        /// affected cells fall back to zeros, a single channel or the air-based label.
        /// </summary>
        public ReportData Generate(ScenarioConfig config, List<SimEvent> events,
            DroneStatus finalDroneStatus, float simulationDuration,
            Dictionary<string, DroneSpec> droneSpecs, Dictionary<string, LaunchPlatformSpec> fireUnitSpecs,
            Dictionary<string, SensorSpec> sensorSpecs)
        {
            // Only the first drone entry selects the threat spec shown in section three; it is
            // null when config.Drones is empty.
            var drone = config.Drones.FirstOrDefault();
            var scene = config.Scene;

            // Each count is a number of matching events, not of distinct drones, so the statistics
            // table shows event counts.
            var destroyed = events.Count(e => e.Type == SimEventType.DroneDestroyed);
            var reached = events.Count(e => e.Type == SimEventType.DroneReachedTarget);
            var intruded = events.Count(e => e.Type == SimEventType.ZoneIntruded);
            // Sums Quantity across all drone entries, e.g. entries of 2 and 3 give 5, while the
            // threat spec still comes from the first entry only.
            var totalDrones = config.Drones.Sum(t => t.Quantity);
            // The outcome compares destroyed with totalDrones; the cases are traced at
            // DetermineInterceptResult.
            var result = DetermineInterceptResult(destroyed, reached + intruded, totalDrones);

            // With no drone entry, the lookup key is "", and threatSpec is expected to stay null.
            // Every threat field below then falls back to enum default or 0.
            droneSpecs.TryGetValue(drone?.DroneSpecId ?? "", out var threatSpec);

            // The integer cloud fields are cast to their enums before translation, so a value with
            // no matching enum member prints as its number.
            var cloudItems = new List<MetaItem>
            {
                new()
                {
                    Label = "气溶胶类型", Value = TranslateAerosol((AerosolType)config.Cloud.AerosolType)
                },
                new() { Label = "抛撒高度", Value = $"{config.Cloud.DisperseHeight:F0} m" },
                new()
                {
                    Label = "触发模式", Value = TranslateTrigger((TriggerMode)config.Cloud.TriggerMode)
                },
                new()
                {
                    Label = "释放方式", Value = TranslateRelease((ReleaseMode)config.Cloud.ReleaseMode)
                },
                new() { Label = "扩散方向", Value = $"{config.Cloud.SpreadAngle:F0}°" },
                new() { Label = "初始规模", Value = $"{config.Cloud.InitialScale:F0} m³" },
                new() { Label = "持续时间", Value = $"{config.Cloud.Duration:F0} s" },
                new() { Label = "释放总量", Value = $"{config.Cloud.TotalAmount:F1} kg" },
                new() { Label = "配置来源", Value = config.Cloud.Source },
            };
            // The four recommendation rows appear only when Source equals "Algorithm" exactly
            // (string == is ordinal and case-sensitive) and a probability estimate is present;
            // otherwise the list keeps its nine base rows.
            if (config.Cloud.Source == "Algorithm" && config.Cloud.EstimatedProbability.HasValue)
            {
                cloudItems.Add(new MetaItem { Label = "推荐弹药数", Value = $"{config.Cloud.SalvoRounds} 发" });
                cloudItems.Add(new MetaItem { Label = "云团间距", Value = $"{config.Cloud.SalvoSpacing:F0} m" });
                // P0 renders the fraction as a whole percentage using the current culture's
                // percent format, e.g. 0.857 becomes about 86 %.
                cloudItems.Add(new MetaItem
                    { Label = "拦截概率估计", Value = $"{config.Cloud.EstimatedProbability.Value:P0}" });
                cloudItems.Add(new MetaItem
                    { Label = "抛撒时机", Value = $"{config.Cloud.RecommendedTiming:F0}s" });
            }

            // Sections uses a collection initializer without new, so these four sections are added
            // to the list ReportData already holds; that list must exist, and sections five to
            // seven are appended to it afterwards in order.
            var report = new ReportData
            {
                Title = "仿真评估报告",
                Header = new List<MetaItem>
                {
                    new() { Label = "任务名称", Value = config.Info.Name },
                    new() { Label = "任务编号", Value = config.Info.ScenarioNumber },
                    new() { Label = "仿真耗时", Value = $"{simulationDuration:F1} 秒" },
                    new() { Label = "气溶胶类型", Value = TranslateAerosol((AerosolType)config.Cloud.AerosolType) },
                },
                Sections =
                {
                    new ReportSection
                    {
                        Title = "一、仿真结果",
                        Blocks = new List<ReportBlock>
                        {
                            new KeyValueBlock
                            {
                                LabelHeader = "统计项",
                                Items = new List<MetaItem>
                                {
                                    new() { Label = "无人机总数", Value = totalDrones.ToString() },
                                    new() { Label = "被摧毁", Value = destroyed.ToString() },
                                    new() { Label = "到达目标", Value = reached.ToString() },
                                    new() { Label = "侵入管控区", Value = intruded.ToString() },
                                    new()
                                    {
                                        Label = "弹药发射",
                                        Value = events.Count(e => e.Type == SimEventType.MunitionLaunched).ToString()
                                    },
                                    new()
                                    {
                                        Label = "目标发现",
                                        Value = events.Count(e => e.Type == SimEventType.TargetDetected).ToString()
                                    },
                                    new()
                                    {
                                        Label = "云团生成",
                                        Value = events.Count(e => e.Type == SimEventType.CloudGenerated).ToString()
                                    },
                                },
                            },
                            new TextBlock { Text = $"对抗结果：{TranslateResult(result)}", Bold = true }
                        }
                    },
                    new ReportSection
                    {
                        Title = "二、作战环境",
                        Blocks = new List<ReportBlock>
                        {
                            new KeyValueBlock
                            {
                                Items = new List<MetaItem>
                                {
                                    new() { Label = "场景类型", Value = TranslateScene((SceneType)scene.SceneType) },
                                    new() { Label = "时间段", Value = scene.TimeOfDay },
                                    new() { Label = "天气", Value = TranslateWeather((WeatherType)scene.WeatherType) },
                                    new() { Label = "风速", Value = $"{scene.WindSpeed:F1} m/s" },
                                    new()
                                    {
                                        Label = "风向", Value = TranslateWindDirection((WindDirection)scene.WindDirection)
                                    },
                                    new() { Label = "温度", Value = $"{scene.Temperature:F1}°C" },
                                    new() { Label = "湿度", Value = $"{scene.Humidity:F0}%RH" },
                                    new() { Label = "气压", Value = $"{scene.Pressure:F0} hPa" },
                                    new() { Label = "能见度", Value = $"{scene.Visibility:F0} m" },
                                    new()
                                    {
                                        Label = "场景范围",
                                        Value =
                                            $"{scene.SceneWidth:F0} × {scene.SceneLength:F0} × {scene.SceneHeight:F0} m (W×L×H)"
                                    },
                                }
                            }
                        }
                    },
                    new ReportSection
                    {
                        Title = "三、威胁目标",
                        Blocks = new List<ReportBlock>
                        {
                            new KeyValueBlock
                            {
                                Items = new List<MetaItem>
                                {
                                    new()
                                    {
                                        Label = "类型",
                                        Value = TranslateTarget((DroneType)(threatSpec?.DroneType ?? default))
                                    },
                                    new()
                                    {
                                        Label = "动力",
                                        Value = TranslatePower((PowerType)(threatSpec?.PowerType ?? default))
                                    },
                                    new() { Label = "数量", Value = $"{totalDrones} 架" },
                                    new()
                                    {
                                        Label = "翼展",
                                        Value = $"{threatSpec?.Wingspan ?? 0:F1} m"
                                    },
                                    new()
                                    {
                                        Label = "速度",
                                        Value = $"{threatSpec?.TypicalSpeed ?? 0:F0} km/h"
                                    },
                                    new()
                                    {
                                        Label = "高度",
                                        Value = $"{threatSpec?.TypicalAltitude ?? 0:F0} m"
                                    },
                                },
                            }
                        }
                    },
                    new ReportSection
                    {
                        Title = "四、云团抛撒配置",
                        Blocks = new List<ReportBlock>
                        {
                            new KeyValueBlock
                            {
                                Items = cloudItems
                            }
                        }
                    }
                }
            };

            // 计算每条记录对应的发射平台行号（与"我方部署"表一致：平台类型记录 × 其下每个子单元）
            var eventFireUnitNum = new Dictionary<string, int>();
            // fuCounter numbers every launch channel across all platforms from 1, while fuRowIndex
            // numbers each physical platform; e.g. one entry with Quantity 2 whose spec has
            // GunCount 2 and ChannelsPerGun 3 maps plat_1 to plat_6 onto row 1 and plat_7 to
            // plat_12 onto row 2.
            var fuCounter = 1;
            var fuRowIndex = 0;
            foreach (var entry in config.Units)
            {
                // Non-launch units are skipped without consuming ids or rows, so detection units
                // never shift platform numbering.
                if (entry.EquipmentRole != (int)EquipmentRole.LaunchPlatform) continue;
                fireUnitSpecs.TryGetValue(entry.LaunchPlatformSpecId, out var platformSpec);
                // Without a spec a platform counts as one channel; with a spec the product is used
                // as given, so a zero in either factor yields no ids for that platform while its
                // row number is still consumed.
                var gunChannels = (platformSpec?.GunCount ?? 1) * (platformSpec?.ChannelsPerGun ?? 1);
                for (var q = 0; q < entry.Quantity; q++)
                {
                    fuRowIndex++;
                    for (var g = 0; g < gunChannels; g++) eventFireUnitNum[$"plat_{fuCounter++}"] = fuRowIndex;
                }
            }

            // 弹药发射事件按行号计数
            var fuLaunchCounts = new Dictionary<int, int>();
            // Launch events whose SourceId is not in the map are dropped here, so they still count
            // in section one's totals but add to no platform row.
            foreach (var e in events.Where(e => e.Type == SimEventType.MunitionLaunched))
                if (eventFireUnitNum.TryGetValue(e.SourceId, out var num))
                    fuLaunchCounts[num] = fuLaunchCounts.GetValueOrDefault(num, 0) + 1;

            // 五、发射单元
            var fuBlocks = new List<ReportBlock>();
            var fuRows = new List<string[]>();
            var fuIndex = 0;
            // Must visit the same launch entries in the same order as the mapping loop above,
            // because fuIndex is matched against fuRowIndex to fetch launch counts; filtering or
            // ordering either loop differently attributes launches to the wrong row.
            foreach (var entry in config.Units.Where(e => e.EquipmentRole == (int)EquipmentRole.LaunchPlatform))
            {
                fireUnitSpecs.TryGetValue(entry.LaunchPlatformSpecId, out var fuSpec);
                var gunChannels = (fuSpec?.GunCount ?? 1) * (fuSpec?.ChannelsPerGun ?? 1);
                for (var q = 0; q < entry.Quantity; q++)
                {
                    fuIndex++;
                    var launches = fuLaunchCounts.GetValueOrDefault(fuIndex, 0);
                    // A missing spec defaults to air-based; any platform type other than AirBased
                    // is labelled ground-based.
                    var type = (PlatformType)(fuSpec?.PlatformType ?? (int)PlatformType.AirBased) == PlatformType.AirBased ? "空基" : "地基";
                    var pType = entry.AerosolType.HasValue
                        ? TranslateAerosol((AerosolType)entry.AerosolType.Value)
                        : "-";
                    // Copies of one entry share Y and Z but sit 50 m apart along X, e.g. PositionX
                    // 100 with Quantity 3 lists 100, 150 and 200; the loaded count shows
                    // MunitionCount when set and otherwise the channel count.
                    fuRows.Add(new[]
                    {
                        $"#{fuIndex}",
                        type,
                        $"({entry.PositionX + q * 50:F0}, {entry.PositionY:F0}, {entry.PositionZ:F0})",
                        pType,
                        $"{entry.MunitionCount ?? gunChannels}",
                        $"{launches}",
                    });
                }
            }

            // The platform table is always added, even with zero rows, so section five starts with
            // it; sensor and zone tables follow only when they have entries.
            fuBlocks.Add(new TableBlock
            {
                Caption = "发射平台",
                Headers = new[] { "#", "平台类型", "位置 (X,Y,Z)", "弹药类型", "挂载量", "发射数" },
                Rows = fuRows
            });

            // 探测单元
            var sensorEntries = config.Units.Where(e => e.EquipmentRole == (int)EquipmentRole.Detection).ToList();
            if (sensorEntries.Count > 0)
            {
                var detRows = new List<string[]>();
                var di = 0;
                foreach (var entry in sensorEntries)
                {
                    sensorSpecs.TryGetValue(entry.SensorSpecId, out var spec);
                    // Each copy of a detection entry becomes its own row at the same position,
                    // numbered D1, D2 and onward across all entries, and the quantity column holds
                    // a literal 1.
                    for (var q = 0; q < entry.Quantity; q++)
                        detRows.Add(new[]
                        {
                            $"D{++di}",
                            $"({entry.PositionX:F0}, {entry.PositionY:F0}, {entry.PositionZ:F0})",
                            $"{spec?.RadarRange ?? 0:F0}", $"{spec?.EORange ?? 0:F0}",
                            $"{spec?.IRRange ?? 0:F0}", $"{spec?.Accuracy ?? 0:F0} m", "1"
                        });
                }

                fuBlocks.Add(new TableBlock
                {
                    Caption = "探测设备",
                    Headers = new[] { "#", "位置 (X,Y,Z)", "雷达", "光电", "红外", "精度", "数量" },
                    Rows = detRows
                });
            }

            // 管控区（如果有）
            if (config.ControlZones.Count > 0)
            {
                var zRows = new List<string[]>();
                var zi = 0;
                // The int casts truncate altitudes toward zero, e.g. a range of 99.8 to 150.2
                // prints as 99-150 m.
                foreach (var z in config.ControlZones)
                    zRows.Add(new[]
                    {
                        $"Z{++zi}",
                        z.Name, $"{(int)z.MinAltitude}-{(int)z.MaxAltitude} m"
                    });

                fuBlocks.Add(new TableBlock
                {
                    Caption = "管控区域",
                    Headers = new[] { "#", "名称", "高度范围" },
                    Rows = zRows
                });
            }

            report.Sections.Add(new ReportSection { Title = "五、我方部署", Blocks = fuBlocks });

            // 六、事件时序
            var tlRows = new List<string[]>();
            var launchSeq = 0;
            var cloudSeq = 0;
            // OrderBy is a stable sort, so events with equal OccurredAt keep their input order,
            // and launch and cloud sequence numbers follow this sorted order rather than list
            // order.
            foreach (var e in events.OrderBy(e => e.OccurredAt))
            {
                // Only launch events get a platform row reference; other event types, and launches
                // from unmapped sources, show "-".
                var srcInfo = e.Type == SimEventType.MunitionLaunched && eventFireUnitNum.TryGetValue(e.SourceId, out var num)
                    ? $"#{num}"
                    : "-";
                // launchSeq and cloudSeq advance separately, so the third launch is tagged 3 even
                // when clouds occur between launches; other events get no tag and keep their bare
                // description.
                var idxTag = e.Type switch
                {
                    SimEventType.MunitionLaunched => $"第 {++launchSeq} 发",
                    SimEventType.CloudGenerated => $"云团 #{++cloudSeq}",
                    _ => ""
                };
                var detail = string.IsNullOrEmpty(idxTag)
                    ? e.Description
                    : $"{idxTag} · {e.Description}";
                // Times are printed with two decimals here but with one decimal in section seven.
                tlRows.Add(new[] { $"{e.OccurredAt:F2}", TranslateEvent(e.Type), detail, srcInfo });
            }

            report.Sections.Add(new ReportSection
            {
                Title = "六、事件时序",
                Blocks = new List<ReportBlock>
                {
                    new TableBlock { Headers = new[] { "时间(s)", "事件", "详情", "火力单元" }, Rows = tlRows }
                }
            });

            // 七、时间线（各阶段耗时）
            var launchTimes = events.Where(e => e.Type == SimEventType.MunitionLaunched)
                .Select(e => e.OccurredAt).OrderBy(t => t).ToList();
            var cloudTimes = events.Where(e => e.Type == SimEventType.CloudGenerated)
                .Select(e => e.OccurredAt).OrderBy(t => t).ToList();
            var destroyTimes = events.Where(e => e.Type == SimEventType.DroneDestroyed)
                .Select(e => e.OccurredAt).OrderBy(t => t).ToList();

            // DefaultIfEmpty(0f) turns an empty list into 0, and the checks below use > 0 to mean
            // "present", so an event recorded at exactly 0 s is handled as if none occurred.
            var firstLaunch = launchTimes.DefaultIfEmpty(0f).FirstOrDefault();
            var lastLaunch = launchTimes.DefaultIfEmpty(0f).LastOrDefault();
            var firstCloud = cloudTimes.DefaultIfEmpty(0f).FirstOrDefault();
            var firstDestroy = destroyTimes.DefaultIfEmpty(0f).FirstOrDefault();

            var tlAnalysisRows = new List<string[]>();
            if (firstLaunch > 0)
            {
                tlAnalysisRows.Add(new[] { "首发发射", $"{firstLaunch:F1}s", "-" });
                // The last-launch row appears only with two or more launches; its duration is the
                // spread between first and last launch, e.g. 2.0 s and 5.5 s give 3.5 s.
                if (launchTimes.Count > 1)
                    tlAnalysisRows.Add(new[] { "末发发射", $"{lastLaunch:F1}s", $"{lastLaunch - firstLaunch:F1}s（弹群展开）" });
                // The launch-to-cloud row needs a cloud event; without one there is no flight time.
                if (firstCloud > 0)
                    tlAnalysisRows.Add(new[] { "发射 → 云团生成", $"{firstLaunch:F1}s → {firstCloud:F1}s", $"{firstCloud - firstLaunch:F1}s（弹药飞行）" });
            }
            // Depends only on a destroy event; firstCloud is not checked here, so with no cloud
            // event the start reads 0.0s and the duration equals firstDestroy.
            if (firstDestroy > 0)
            {
                tlAnalysisRows.Add(new[] { "云团生成 → 首个击毁", $"{firstCloud:F1}s → {firstDestroy:F1}s", $"{firstDestroy - firstCloud:F1}s（暴露毁伤）" });
            }
            // The total-time row is always added, so the phase table is never empty.
            tlAnalysisRows.Add(new[] { "总耗时", $"0 → {simulationDuration:F1}s", $"{simulationDuration:F1}s" });

            // The summary text always has the counts line; the window-and-flight line is added
            // only when a launch time above 0 exists, and its flight part shows "-" without a
            // cloud, e.g. launches at 2.0 and 5.5 s with a cloud at 8.0 s give a 3.5 s window and
            // a 6.0 s flight.
            var tlBlocks = new List<ReportBlock>
            {
                new TableBlock
                {
                    Headers = new[] { "阶段", "时间", "耗时" },
                    Rows = tlAnalysisRows
                },
                new TextBlock
                {
                    Text = "统计汇总：",
                    Bold = true,
                },
                new TextBlock
                {
                    Text = string.Join("\n", new[]
                    {
                        $"- 弹药发射 {launchTimes.Count} 发，云团生成 {cloudTimes.Count} 朵，击毁 {destroyTimes.Count} 架",
                    }.Concat(
                        firstLaunch > 0 && lastLaunch > 0
                        ? new[] { $"- 发射窗口 {lastLaunch - firstLaunch:F1}s，弹药飞行 {(firstCloud > 0 ? $"{firstCloud - firstLaunch:F1}s" : "-")}" }
                        : Enumerable.Empty<string>()
                    ).ToList())
                }
            };

            report.Sections.Add(new ReportSection { Title = "七、时间线", Blocks = tlBlocks });

            return report;
        }

        /// <summary>
        /// Classifies the outcome from the destroyed count against the total, e.g. 3 of 3 destroyed
        /// is Success, 2 of 3 is Partial and 0 of 3 is Failed.
        /// </summary>
        public InterceptResult DetermineInterceptResult(int destroyed, int reachedOrIntruded, int total)
        {
            // A zero total is Failed regardless of destroyed; without this check 0 >= 0 would
            // report an empty scenario as Success.
            if (total == 0) return InterceptResult.Failed;
            // Using >= means a destroyed count above the total still gives Success.
            if (destroyed >= total) return InterceptResult.Success;
            if (destroyed > 0) return InterceptResult.Partial;
            return InterceptResult.Failed;
        }

        /// <summary>
        /// Values outside the three outcomes map to a fixed unknown label instead of the enum name.
        /// </summary>
        private static string TranslateResult(InterceptResult r) => r switch
        {
            InterceptResult.Success => "成功拦截",
            InterceptResult.Partial => "部分拦截",
            InterceptResult.Failed => "拦截失败",
            _ => "未知"
        };


        /// <summary>
        /// Unlisted values fall back to ToString, which gives the member name or, for an undefined
        /// integer, its digits; each translator below uses the same fallback.
        /// </summary>
        internal static string TranslateAerosol(AerosolType t) => t switch
        {
            AerosolType.InertGas => "惰性气体（吸入式灭火）",
            AerosolType.ActiveMaterial => "活性材料（爆燃式）",
            AerosolType.ActiveFuel => "活性燃料（吸入式爆炸）",
            _ => t.ToString()
        };

        internal static string TranslateWeather(WeatherType w) => w switch
        {
            WeatherType.Sunny => "晴天", WeatherType.Overcast => "阴天", WeatherType.Fog => "雾天",
            WeatherType.Rain => "雨天", WeatherType.Night => "夜间", _ => w.ToString()
        };

        /// <summary>
        /// Maps all eight compass points, each label pairing the direction text with its
        /// abbreviation.
        /// </summary>
        internal static string TranslateWindDirection(WindDirection d) => d switch
        {
            WindDirection.N => "北 (N)", WindDirection.NE => "东北 (NE)", WindDirection.E => "东 (E)",
            WindDirection.SE => "东南 (SE)", WindDirection.S => "南 (S)", WindDirection.SW => "西南 (SW)",
            WindDirection.W => "西 (W)", WindDirection.NW => "西北 (NW)", _ => d.ToString()
        };

        internal static string TranslateScene(SceneType s) => s switch
        {
            SceneType.Urban => "城市", SceneType.Plain => "平原", SceneType.Mountain => "山区",
            SceneType.Coast => "海岸", _ => s.ToString()
        };

        internal static string TranslateTrigger(TriggerMode t) => t switch
        {
            TriggerMode.Time => "时间触发", TriggerMode.Area => "区域触发", TriggerMode.Manual => "手动触发",
            _ => t.ToString()
        };
        internal static string TranslateTarget(DroneType t) => t switch
        {
            DroneType.Rotor => "旋翼", DroneType.FixedWing => "固定翼", DroneType.HighSpeed => "高速目标",
            _ => t.ToString()
        };
        internal static string TranslatePower(PowerType p) => p switch
        {
            PowerType.Electric => "电推式", PowerType.Piston => "活塞式", PowerType.Jet => "喷吸气式",
            _ => p.ToString()
        };
        internal static string TranslateRelease(ReleaseMode r) => r switch
        {
            ReleaseMode.Single => "单次齐射", ReleaseMode.Continuous => "连续释放",
            ReleaseMode.Pulse => "脉冲释放", _ => r.ToString()
        };


        /// <summary>
        /// Labels every row of the event timeline, including the simulation-end event, which has no
        /// count in section one.
        /// </summary>
        private static string TranslateEvent(SimEventType t) => t switch
        {
            SimEventType.MunitionLaunched => "弹药发射",
            SimEventType.CloudGenerated => "云团生成",
            SimEventType.DroneDestroyed => "目标击毁",
            SimEventType.DroneReachedTarget => "抵达目标",
            SimEventType.ZoneIntruded => "侵入管控区",
            SimEventType.SimulationEnd => "仿真结束",
            SimEventType.TargetDetected => "目标发现",
            _ => t.ToString()
        };
    }
}
