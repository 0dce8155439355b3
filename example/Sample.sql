create table tbDevice(deviceid integer primary key autoincrement, devicename text, devtype text, usernum int);
create table tbRepair(itemid integer primary key, title text, deviceid int, urgent int);
insert into tbDevice(devicename,devtype,usernum) values('一楼空调','1',1),('办公电脑','2',1),('会议室空调','1',2);
insert into tbRepair values(1,'空调不制冷',1,1),(2,'电脑蓝屏',2,0),(3,'空调漏水',3,0),(4,'电脑无法开机',2,1),(5,'重复报修',1,0);
insert into tbModuleInfo values(1,'报修管理','menu','','',0,1),(2,'报修单','page','"url":"repair"','',1,1),(3,'系统设置','page','"url":"config"','SysAdmin',0,2),(4,'设备','page','"url":"device"','DevAdmin',1,2);
insert into tbUserPriv values(1,'DevAdmin');
insert into tbConfigColumn values('device','list','设备名称','devicename',120,'center','1',1),('device','list','类型','devtype',null,null,'2',2);
insert into tbFlowListColumn values('repair','标题','title',200,'left',1),('repair','紧急','urgent',80,null,2);
insert into tbFlowSearch values('repair','标题','input',null,'title',1),('repair','设备','select','ConnMain:FlowListSql:GetMyDevices:UserNum','deviceid',2),('repair','状态','checkboxgroup',null,'state',3);
insert into tbTableEditColumn values('tbdevice','编号','deviceID','1',null,null,null,null,null,1),('tbdevice','设备名称','devicename','0','input',null,null,150,'1',2),
  ('tbdevice','类型','devtype','0','select','{"1":"空调","2":"电脑"}',100,null,'0',3),('tbdevice','使用人','usernum','0','input',null,80,null,null,4);
insert into tbFlow values('repair','报修');
insert into tbFlowNode values('repair','N1','报修',1),('repair','N2','维修',2),('repair','N3','验收',3);
insert into tbFlowStay values('repair',1,'N2',1),('repair',2,'N2',2),('repair',3,'N3',1);
insert into tbFlowHistory values('repair',1,'N1','提交',datetime('now','localtime','-2 days'),1,1),
  ('repair',2,'N1','提交',datetime('now','localtime','-5 days'),1,1),
  ('repair',3,'N1','提交',datetime('now','localtime','-1 days'),2,1),('repair',3,'N2','维修',datetime('now','localtime','-3 hours'),2,1),
  ('repair',4,'N1','提交',datetime('now','localtime','-10 days'),1,1),('repair',4,'N2','维修',datetime('now','localtime','-9 days'),2,1),
  ('repair',4,'N3','验收',datetime('now','localtime','-8 days'),1,4),
  ('repair',5,'N1','提交',datetime('now','localtime','-1 days'),1,1),('repair',5,'N1','作废',datetime('now','localtime','-20 hours'),1,3);
