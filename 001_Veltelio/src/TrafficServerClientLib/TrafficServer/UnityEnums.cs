namespace Veltelio.UnityWebService.Client {

            [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.15.10.0 (NJsonSchema v10.6.10.0 (Newtonsoft.Json v11.0.0.0))")]
            public enum AlarmStateCodes
            {
                Inactive = 0,
                Active = 7,
                EmergencyCall = 10,
                AlarmCall = 50,
                Present = 88,
                Assistance = 110,
            }
            
            [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.18.2.0 (NJsonSchema v10.8.0.0 (Newtonsoft.Json v11.0.0.0))")]
            public enum AlarmTypeCodes
            {
                Unknown = 0,
                GeneralAlarm = 1,
                PatientSignalAlarm = 2,
                FixedSocialCareAlarm = 4,
                Obsolete5 = 5,
                MobileAssaultAlarm = 6,
                FixedAssaultAlarm = 7,
                HighTemperatureAlarm = 8,
                LowTemperatureAlarm = 9,
                WanderingAlarm = 10,
                MobileSocialCareAlarm = 11,
                OutOfBedAlarm = 12,
                GpsTrackingAlarm = 13,
                MobileAssistanceAlarm = 14,
                OutOfRoomAlarm = 15,
                FireAlarm = 47,
                NotClosedAlarm = 899,
                NotOutOfBedAlarm = 900,
                InactivityAlarm = 901,
                Obsolete902 = 902,
                SoundLevelAlarm = 903,
                EpilepsyAlarm = 904,
                LowFoodIntakeAlarm = 905,
                PronePositionAlarm = 906,
                IncontinenceAlarm = 907,
                NotBackInBedAlarm = 908,
                StoveGuardAlarm = 909,
                WaterLeakageAlarm = 910,
                UprightInBedAlarm = 911,
                ActivityAlarm = 912,
                PersonEntersRoomAlarm = 913,
                OutOfChairAlarm = 914,
                TooLongGoneAlarm = 915,
                AbsenceAlarm = 916,
                LackOfMovementInBedAlarm = 917,
                MedicinesNotTakenAlarm = 918,
                MedicineSoonEmptyAlarm = 919,
                MedicineEmptyAlarm = 920,
                RespirationRateAlarm = 921,
                OxygenSaturationAlarm = 922,
                MedicineNotTakenAlarm = 923,
                OfflineAlert = 950,
                BatteryLowAlert = 951,
                BatteryFailureAlert = 952,
                JammedAlert = 953,
                PowerFailureAlert = 954,
                TamperAlert = 955,
                LowSignalAlert = 956,
                CriticallyLowBatteryAlert = 957,
                MalfunctionAlert = 966,
                MalfunctionContentContainerAlert = 967,
                MalfunctionExcessContainerAlert = 968,
                LoggedOutAlert = 980,
                HighEnergyAlert = 981,
                LowEnergyAlert = 982,
                LoadErrorAlert = 984,
                MaintenanceNeededAlert = 1001,
                PowerOverloadAlert = 1002,
                ConfigurationAlert = 1003,
                OutdatedSoftwareAlert = 1004,
                PowerOffAlert = 1005,
                LightsOnMiracle = 10003,
                LightsOffMiracle = 10004,
                LockedMiracle = 10007,
                UnlockedMiracle = 10008,
                DoorCallMiracle = 10009,
                OpenMiracle = 10010,
                ClosedMiracle = 10011,
                VideoSupervisionMiracle = 10012,
                DigitalSupervisionMiracle = 10013,
                MedicineTakenMiracle = 10014,
                Obsolete10015 = 10015,
                TwoWaySpeechMiracle = 10016,
                RegularCallMiracle = 10017,
                SocialCareAlarmCallMiracle = 10018,
            }
            
            public enum GuidType
            {
                Invalid = 0,

                Anything = 1,

                User = 2,

                Project = 4,

                Partner = 5,

                Controller = 6,

                Interface = 7,

                Device = 8,

                VeltelioProxy = 9,

                ProjectInfo = 10,

                LoginLog = 11,

                SecretString = 13,

                Alarm = 14,

                HashFileAssignment = 15,

                MeterPoint = 17,

                ProjectEvent = 19,

                AlarmDefinition = 20,

                AlarmAssignment = 21,

                Email = 22,

                SMS = 23,

                Site = 24,

                ProjectProperty = 25,

                Zone = 27,

                ProjectRequest = 28,

                DeviceProperty = 29,

                HealthCareAlarm = 30,

                Rule = 31,

                Token = 33,

                DeviceHistory = 34,

                Bus = 35,

                ResidencePlusResource = 41
            }
}

namespace TrafficServerClientLib.TrafficServer {

        public class UnityEnums {

            /// <summary>
            /// The client types.
            /// </summary>
            [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.18.2.0 (NJsonSchema v10.8.0.0 (Newtonsoft.Json v11.0.0.0))")]
            public enum ClientType
            {
                Unknown = 0,
                Obsolete1 = 1,
                HealthCare = 2,
                Obsolete3 = 3,
                AlarmBoardG1 = 4,
                Obsolete5 = 5,
                Obsolete6 = 6,
                Obsolete7 = 7,
                Obsolete8 = 8,
                Obsolete9 = 9,
                Obsolete10 = 10,
                XSetup = 11,
                Obsolete12 = 12,
                Obsolete13 = 13,
                AdminPortal = 14,
                Obsolete15 = 15,
                WelfarePortal = 16,
                Obsolete17 = 17,
                Spux = 18,
                RuleEngine = 19,
                Obsolete20 = 20,
                Obsolete21 = 21,
                Obsolete22 = 22,
                Family = 23,
                WallPanelG2 = 24,
                HealthFacilityServer = 25,
                AlarmBoardG2 = 26,
                Obsolete27 = 27,
                Obsolete28 = 28,
                Obsolete29 = 29,
                Obsolete30 = 30,
                ActiveApp = 31,
                VeltelioFix = 32,
                ConnectedDevice = 33,
                TouchV3 = 34,
            }

            public enum EventProgressType {

                ZonePresence = 1,

                EventPresence = 2,
            }
    }  
}
