using PlcComm.OpcServers;

// 启动 OPC UA 服务器（读取当前目录下的 NodeDatas.xml），然后一直运行，直到进程被停止
new OpcServerBase().Execute();
Thread.Sleep(Timeout.Infinite);
