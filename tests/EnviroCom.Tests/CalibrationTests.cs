using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using WelvaZa.EnviroCom.Common;
using Xunit;

namespace WelvaZa.EnviroCom.Tests
{
    public class CalibrationTests
    {
        // At Bt Als Bls Ahs Bhs Speed, then ten device values, with the device's own formatting.
        private const string Frame = "1.000 0.50 1000 -12 1020 7 18 a 0.10 3 4 5 6 7 8 9 X";
        private const string OtherFrame = "1.100 -0.25 990 -10 1010 5 1 a 0.10 3 4 5 6 7 8 9 Y";

        /// <summary>
        /// Records what CalibrationManager.Instance raises, and unsubscribes when disposed.
        /// </summary>
        private class Recorder : IDisposable
        {
            public List<CalibrationEngineRequest> Requests = new List<CalibrationEngineRequest>();
            public List<CalibrationStages> Stages = new List<CalibrationStages>();
            public int Begins;
            public int Ends;

            private CalibrationManager M { get { return CalibrationManager.Instance; } }

            public Recorder()
            {
                M.OnCalibrationEngineRequest += OnRequest;
                M.OnCalibrationStage += OnStage;
                M.OnBeginCalibration += OnBegin;
                M.OnEndCalibration += OnEnd;
            }

            private void OnRequest(object sender, CalibrationEngineRequest e) { Requests.Add(e); }
            private void OnStage(object sender, EventArgs e) { Stages.Add(M.Stage); }
            private void OnBegin(object sender, EventArgs e) { Begins++; }
            private void OnEnd(object sender, EventArgs e) { Ends++; }

            public void Dispose()
            {
                M.OnCalibrationEngineRequest -= OnRequest;
                M.OnCalibrationStage -= OnStage;
                M.OnBeginCalibration -= OnBegin;
                M.OnEndCalibration -= OnEnd;
            }
        }

        private static string[] Parts(string frame)
        {
            return frame.Split(' ');
        }

        [Fact]
        public void Frame_IsWrittenBackUnchangedButForTheChangedFields()
        {
            using (new TestFolder())
            {
                CalibrationManager m = CalibrationManager.Instance;
                m.BeginCalibration();
                Assert.Null(m.InitialCalibrationData);
                m.SetCalibration(Frame);

                Assert.Equal(1.0f, m.CalibrationData.At);
                Assert.Equal(0.5f, m.CalibrationData.Bt);
                Assert.Equal((ushort)1000, m.CalibrationData.Als);
                Assert.Equal((short)-12, m.CalibrationData.Bls);
                Assert.Equal((ushort)1020, m.CalibrationData.Ahs);
                Assert.Equal((short)7, m.CalibrationData.Bhs);
                Assert.Equal(18, m.CalibrationData.Speed);
                Assert.Equal(Frame, m.CalibrationData.ToString());

                m.CalibrationData.Bt = -1.25f;
                m.CalibrationData.Bhs = -3;
                m.CalibrationData.Speed = 1;
                string[] expected = Parts(Frame);
                expected[1] = "-1.25";
                expected[5] = "-3";
                expected[6] = "1";
                Assert.Equal(string.Join(" ", expected), m.CalibrationData.ToString());
                // The pages change a copy: the frame as read stays as it was.
                Assert.Equal(Frame, m.InitialCalibrationData.ToString());

                // The first frame ever read is kept as the factory calibration, and only that one.
                m.SetCalibration(OtherFrame);
                Assert.Equal(OtherFrame, m.InitialCalibrationData.ToString());
                Assert.Equal(Frame, File.ReadAllText(ConfigurationManager.CalibrationFilePath));
            }
        }

        [Theory]
        [InlineData(TemperatureCalibrationMode.OnePoint, 20f, 21.5f, 0f, 0f, 1.0f, 1.5f)]
        [InlineData(TemperatureCalibrationMode.TwoPoint, 10f, 12f, 30f, 42f, 1.5f, -3.0f)]
        public void SaveTemperatureCalibration_WritesAtAndBt(TemperatureCalibrationMode mode, float device1, float reference1, float device2, float reference2, float at, float bt)
        {
            using (new TestFolder())
            using (Recorder r = new Recorder())
            {
                CalibrationManager m = CalibrationManager.Instance;
                m.BeginCalibration();
                m.SetCalibration(Frame);
                m.CalibrationModel.Temperature.Mode = mode;
                m.CalibrationModel.Rotation.Mode = RotationCalibrationMode.Skip;
                m.NextStage();
                TemperatureCalibrationModel t = m.CalibrationModel.Temperature;
                t.DeviceMeasurement_1 = device1;
                t.ReferenceMeasurement_1 = reference1;
                t.DeviceMeasurement_2 = device2;
                t.ReferenceMeasurement_2 = reference2;

                m.SaveTemperatureCalibration();

                CalibrationEngineRequest request = r.Requests.Single();
                Assert.Equal(CalibrationStages.Temperature, request.Stage);
                string[] parts = Parts(request.CalibrationData);
                Assert.Equal(at, float.Parse(parts[0], CultureInfo.InvariantCulture), 5);
                Assert.Equal(bt, float.Parse(parts[1], CultureInfo.InvariantCulture), 5);
                Assert.Equal(Parts(Frame).Skip(2), parts.Skip(2));
                m.CancelCalibration();
            }
        }

        [Theory]
        // k = (b2 - b1) / (s2 - s1): gain + 1000k, offset + b1 - k*s1.
        [InlineData(1000, 10, 100f, 300f, 5f, 9f, 1020, 13)]
        [InlineData(1000, 10, 100f, 300f, 4f, -6f, 950, 19)]
        [InlineData(1500, -20, 50f, 150f, -2f, -2f, 1500, -22)]
        public void CalcAhsAndBhs_FitTheLineThroughBothOffsets(int gain, int offset, float s1, float s2, float b1, float b2, int newGain, int newOffset)
        {
            CalibrationManager m = CalibrationManager.Instance;
            Assert.Equal((ushort)newGain, m.CalcAhs((ushort)gain, (short)offset, s1, s2, b1, b2));
            Assert.Equal((short)newOffset, m.CalcBhs((ushort)gain, (short)offset, s1, s2, b1, b2));
        }

        [Theory]
        [InlineData(TemperatureCalibrationMode.OnePoint, false)]
        [InlineData(TemperatureCalibrationMode.Skip, true)]
        public void WholeRun_RequestsTheDevice_AddsHistoryLine_AndWritesReport(TemperatureCalibrationMode temperature, bool temperatureHidden)
        {
            using (new TestFolder())
            using (Recorder r = new Recorder())
            {
                string[] reportsBefore = Directory.GetFiles(ConfigurationManager.ReportsPath);
                CalibrationManager m = CalibrationManager.Instance;
                m.BeginCalibration();
                Assert.Equal(1, r.Begins);
                m.SetCalibration(Frame);
                m.CalibrationModel.OperatorName = "Tester";
                m.CalibrationModel.Temperature.Mode = temperature;
                m.CalibrationModel.Rotation.Mode = RotationCalibrationMode.OnePoint;

                m.NextStage();
                if (temperature != TemperatureCalibrationMode.Skip)
                {
                    Assert.Equal(CalibrationStages.Temperature, m.Stage);
                    m.CalibrationModel.Temperature.UserSet_1 = 37.5f;
                    m.SetDeviceTemperature(37.5f);
                    m.NextStage();
                }
                Assert.Equal(CalibrationStages.Rotation, m.Stage);
                m.SetDeviceRotationSpeed(200f);
                m.CalibrationData.Bhs = 9;
                m.SetCalibration();
                m.NextStage();

                List<CalibrationStages> stages = new List<CalibrationStages> { CalibrationStages.None };
                if (temperature != TemperatureCalibrationMode.Skip)
                    stages.Add(CalibrationStages.Temperature);
                stages.Add(CalibrationStages.Rotation);
                stages.Add(CalibrationStages.Complete);
                Assert.Equal(stages, r.Stages);
                Assert.Equal(CalibrationStages.None, m.Stage);
                Assert.Equal(1, r.Ends);

                string changed = Frame.Replace(" 7 18 ", " 9 18 ");
                List<CalibrationEngineRequest> requests = r.Requests;
                if (temperature != TemperatureCalibrationMode.Skip)
                {
                    Assert.Equal(CalibrationStages.Temperature, requests[0].Stage);
                    Assert.Equal(37.5f, requests[0].ValueSet);
                    Assert.Null(requests[0].CalibrationData);
                    requests = requests.Skip(1).ToList();
                }
                Assert.Equal(3, requests.Count);
                Assert.Equal(CalibrationStages.Rotation, requests[0].Stage);
                Assert.Equal(200f, requests[0].ValueSet);
                Assert.Null(requests[0].CalibrationData);
                Assert.Equal(CalibrationStages.Rotation, requests[1].Stage);
                Assert.Equal(changed, requests[1].CalibrationData);
                Assert.Equal(CalibrationStages.Complete, requests[2].Stage);
                Assert.Equal(changed, requests[2].CalibrationData);

                string line = File.ReadAllLines(ConfigurationManager.CalibrationHistoryFilePath).Single();
                CalibrationModel record = JsonConvert.DeserializeObject<CalibrationModel>(line);
                Assert.Equal("Tester", record.OperatorName);
                Assert.Equal(temperature, record.Temperature.Mode);
                Assert.False(record.IsFactory);

                string report = Directory.GetFiles(ConfigurationManager.ReportsPath).Except(reportsBefore).Single();
                string html = File.ReadAllText(report);
                File.Delete(report);
                Assert.Contains("Tester", html);
                Assert.DoesNotContain("{", html.Substring(html.IndexOf("<body>")));
                Assert.Equal(temperatureHidden, html.Contains("temperature hideElement"));
                if (!temperatureHidden)
                    Assert.Contains("37.5", html);
            }
        }

        [Fact]
        public void Cancel_WritesInitialFrameBackWithoutHistory_RestoreFactoryWritesFirstFrame()
        {
            using (new TestFolder())
            using (Recorder r = new Recorder())
            {
                CalibrationManager m = CalibrationManager.Instance;
                m.BeginCalibration();
                m.SetCalibration(Frame);
                m.CancelCalibration();
                m.BeginCalibration();
                m.SetCalibration(OtherFrame);
                m.CalibrationModel.Rotation.Mode = RotationCalibrationMode.Skip;
                m.NextStage();
                m.CalibrationData.At = 1.0f;
                m.CalibrationData.Bt = 0.0f;
                m.SetCalibration();
                r.Requests.Clear();
                r.Ends = 0;

                m.CancelCalibration();

                CalibrationEngineRequest request = r.Requests.Single();
                Assert.Equal(CalibrationStages.Complete, request.Stage);
                Assert.Equal(OtherFrame, request.CalibrationData);
                Assert.Equal(CalibrationStages.None, m.Stage);
                Assert.Equal(CalibrationStages.None, r.Stages.Last());
                Assert.Equal(1, r.Ends);
                Assert.False(File.Exists(ConfigurationManager.CalibrationHistoryFilePath));

                r.Requests.Clear();
                m.RestoreFactoryCalibration();

                request = r.Requests.Single();
                Assert.Equal(CalibrationStages.Complete, request.Stage);
                Assert.Equal(Frame, request.CalibrationData);
                string line = File.ReadAllLines(ConfigurationManager.CalibrationHistoryFilePath).Single();
                Assert.True(JsonConvert.DeserializeObject<CalibrationModel>(line).IsFactory);
            }
        }
    }
}
